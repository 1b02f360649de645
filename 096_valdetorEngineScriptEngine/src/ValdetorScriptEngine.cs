/*
 * Creates a directory when missing and returns the same path, so callers can use the result
 * inline.
 */
using System.IO;

namespace valdetor.Engine.ScriptEngine
{
    public class ValdetorScriptEngine
    {
        public static void InitializeEngine()
        {
        }

        public static string CreateDirIfDoesNotExist(string dir)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }

    }
}
