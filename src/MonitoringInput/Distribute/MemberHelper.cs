/*
 * Builds a subtree editor code. For example, ("01", "5") gives "01;5", and a null or empty prefix
 * with "5" gives "5".
 */
namespace MonitoringInput.Distribute
{
    public class MemberCodePrefixInfo
    {
        public string CodePrefix { get; set; }
        public string Code { get; set; }
    }

    public class MemberHelper
    {
        private static object __locker = new object();
        public static string GetSubtreeEditorCode(string codePrefix, string code)
        {
            lock (__locker)
            {
                string template = "{0};{1}";
                if (string.IsNullOrEmpty(codePrefix)) template = "{1}";

                return string.Format(template, codePrefix, code);
            }
        }
    }
}
