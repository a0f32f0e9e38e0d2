/*
 * Ends every running process whose name matches this executable's file name, including the current
 * process. Calling it therefore shuts down this application together with any other running
 * instances.
 */
using System;
using System.Diagnostics;


namespace BlendDemo
{
    class MyGlobal
    {
        /// <summary>
        //杀死exe进程关掉自己因为多个实例化没有关闭
        /// </summary>
        public static void KillThread()
        {
            //杀死其它进程
            string moduleName = Process.GetCurrentProcess().MainModule.FileName;
            // Strips the folder and then the extension, so a path ending in \Demo.exe becomes
            // Demo, which is the form ProcessName reports.
            moduleName = moduleName.Substring(moduleName.LastIndexOf('\\') + 1);
            moduleName = moduleName.Substring(0, moduleName.LastIndexOf('.'));
            Process[] processes = Process.GetProcesses();
            foreach (Process myproces in processes)
            {
                if (myproces.ProcessName == moduleName)
                {
                    myproces.Kill();
                }
            }

        }
    }
}
