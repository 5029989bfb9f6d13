/*
 * Logging contract with four levels, each taking a message and params arguments, plus
 * IsDebugEnabled.
 */
namespace SolvaTra.Common.Log
{
    public interface ILogger
    {
        void Debug(string msg, params object[] pars);
        void Info(string msg, params object[] pars);
        void Warn(string msg, params object[] pars);
        void Error(string msg, params object[] pars);

        bool IsDebugEnabled { get; }
    }
}
