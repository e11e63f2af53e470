namespace NpsEmailingCommons
{
    /// <summary>
    /// Outcome of an interactive sign-in.
    /// </summary>
    public class AuthItoken
    {
        public enum Status
        {
            StatusOK,
            KeyMissing,
            AuthorizationFailed,
            UndefinedError
        }
    }
}
