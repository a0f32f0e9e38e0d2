/*
 * Reads and writes string values in an INI file through the Windows profile-string API. The path
 * given to the constructor is used by every later call, so one instance serves one file. Values
 * are addressed by section and key, and both methods pass them straight to the API.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace LansaLia
{
    public class IniHelper
    {
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]

        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]

        private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

        private string sPath = null;

        /// <summary>
        /// 初使化IniHelper类
        /// </summary>
        /// <param name="path">path:ini文件的路径[e:\Config.ini]</param>
        public IniHelper(string path)
        {
            sPath = path;
        }

        
        public void WriteValue(string section, string key, string value)
        {
            WritePrivateProfileString(section, key, value, sPath);
        }

        public string ReadValue(string section, string key)
        {
            System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
            // Reads at most 255 characters including the terminator, so longer values come back
            // cut short. A missing section or key yields the empty default.
            GetPrivateProfileString(section, key, "", temp, 255, sPath);
            return temp.ToString();
        }
    }
}
