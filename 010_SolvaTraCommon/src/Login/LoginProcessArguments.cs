/*
 * Carries the settings passed to the separate login process and converts them to and from a
 * space-separated command line. ToArguments writes the fields in the same positional order the
 * string[] constructor reads them. For example "1234 5678 7 1033 Jive Edit abc" gives handle 1234,
 * process 5678, version "7", LCID 1033, Jive, Edit and parameter "abc".
 */
using System;
using System.Globalization;
using System.Text;
using SolvaTra.Common.Config.Account;

namespace SolvaTra.Common.Login
{
    public class LoginProcessArguments
    {
        public LoginProcessArguments()
        {
        }

        public LoginProcessArguments(string[] args)
        {
            // Six positional values are required; the seventh, MethodParam, is optional.
            if (args.Length < 6) throw new ArgumentException("Not enoght arguments");

            // long.Parse and int.Parse throw their own exceptions on bad text, while LCID is
            // checked with TryParse and reported as ArgumentException.
            ParentWindowHandle = new IntPtr(long.Parse(args[0]));
            ParentProcessId = int.Parse(args[1]);
            ParentProcessVersion = args[2];
            int lcid;
            if (!int.TryParse(args[3], out lcid)) throw new ArgumentException(string.Format("Failed to parse {0} as int (LCID)", args[3]));
            LCID = lcid;
            string accountTypeStr = args[4];
            // Enum.IsDefined with a string matches member names exactly, so a numeric or
            // differently cased value is rejected here before Enum.Parse.
            if (!Enum.IsDefined(typeof (AccountType), accountTypeStr)) throw new ArgumentException(string.Format("provider name '{0}' is not defined", accountTypeStr));
            AccountType = (AccountType)Enum.Parse(typeof(AccountType), accountTypeStr);
            string loginMethodStr = args[5];
            if (!Enum.IsDefined(typeof(LoginProcessMethods), loginMethodStr)) throw new ArgumentException(string.Format("method name '{0}' is not defined", loginMethodStr));
            MethodName = (LoginProcessMethods)Enum.Parse(typeof(LoginProcessMethods), loginMethodStr);
            if (args.Length > 6)
                MethodParam = args[6];
        }

        public IntPtr ParentWindowHandle { get; set; }
        public int ParentProcessId { get; set; }
        public string ParentProcessVersion { get; set; }
        public int LCID { get; set; }
        public AccountType AccountType { get; set; }
        public LoginProcessMethods MethodName { get; set; }
        public string MethodParam { get; set; }

        public string ToArguments()
        {
            var sb = new StringBuilder();

            sb.Append(ParentWindowHandle);
            sb.Append(' ');
            sb.Append(ParentProcessId.ToString(CultureInfo.InvariantCulture));
            sb.Append(' ');
            sb.Append(ParentProcessVersion);
            sb.Append(' ');
            sb.Append(LCID.ToString(CultureInfo.InvariantCulture));
            sb.Append(' ');
            sb.Append(AccountType.ToString());
            sb.Append(' ');
            sb.Append(MethodName);
            // A null MethodParam is left off, so the constructor sees six values and keeps it
            // null.
            if (MethodParam != null)
            {
                sb.Append(' ');
                sb.Append(MethodParam);
            }

            return sb.ToString();
        }
    }
}
