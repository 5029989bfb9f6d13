/*
 * Task provider contract to read, create, update and delete SolvaTraTask objects, plus a URL
 * lookup by task id string.
 */
using System;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// Interface to implement to support task manipulation
    /// </summary>
    public interface ISolvaTraTasksProvider
    {
        SolvaTraTask[] GetIncompleteTasks();
        SolvaTraTask[] GetTasksByFolder(SolvaTraFolder folder);
        /// <summary>
        /// This overload adds a sinceTime DateTime to the folder query; CreateTask below returns
        /// its own SolvaTraTask.
        /// </summary>
        SolvaTraTask[] GetTasksByFolder(SolvaTraFolder folder, DateTime sinceTime);
        SolvaTraTask CreateTask(SolvaTraTask solvaTraTask);
        void UpdateTask(SolvaTraTask solvaTraTask);
        void DeleteTask(SolvaTraTask solvaTraTask);
        string GetTaskUrl(string taskId);
    }
}
