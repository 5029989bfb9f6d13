namespace SolvaTra.Common.Interfaces.Services
{
    /// <summary>
    /// Searches the content of a Jive server.
    /// </summary>
    public interface ISearchService
    {
    }

    /// <summary>
    /// Reads the places (spaces, groups, projects) of a Jive server.
    /// </summary>
    public interface IPlaceService
    {
    }

    /// <summary>
    /// Uploads and downloads the files of a Jive server.
    /// </summary>
    public interface IFileService
    {
    }

    /// <summary>
    /// Reads the people of a Jive server.
    /// </summary>
    public interface IUserService
    {
    }

    /// <summary>
    /// Reads the activity streams of a Jive server.
    /// </summary>
    public interface IStreamsService
    {
    }
}
