namespace SolvaTra.Common.Login
{
    /// <summary>
    /// What the login process is started to do; passed to it by name.
    /// </summary>
    public enum LoginProcessMethods
    {
        Login,
        Add,
        Edit
    }
}
