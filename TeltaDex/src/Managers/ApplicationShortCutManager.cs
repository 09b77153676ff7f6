/*
 * Creates Windows .lnk shortcut files through the COM shell interfaces of IWshRuntimeLibrary. Both
 * methods create the shell object from a fixed class ID, ask it for a shortcut at the wanted path,
 * set the target and save. CreateShortcutToDesktop names the link after the target file and puts
 * it on the current user's desktop. CreateShortcut takes the name and folder explicitly and also
 * sets the working directory and icon.
 */
using System.Runtime.InteropServices;
using IWshRuntimeLibrary;
using System;
using System.IO;

namespace TeltaDex.Managers
{
    public static class ApplicationShortCutManager
    {
        public static void CreateShortcutToDesktop(string targetFilePath)
        {
            // Example: C:\Apps\Tool.exe gives the link name Tool.lnk.
            string shortcutName = Path.GetFileNameWithoutExtension(targetFilePath) + ".lnk";
            IWshShell wsh = (IWshShell)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
            IWshShortcut shortcut = (IWshShortcut)wsh.CreateShortcut(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), shortcutName ?? ""));
            shortcut.TargetPath = targetFilePath;
            shortcut.Save();
        }
        public static void CreateShortcut(string shortcutName, string shortcutPath, string targetFileLocation)
        {
            //创建一个Windows脚本宿主对象
            IWshShell shell = (IWshShell)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
            //创建一个快捷方式对象
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath + "\\" + shortcutName + ".lnk");
            //指定快捷方式目标路径
            shortcut.TargetPath = targetFileLocation;
            //指定快捷方式文件夹路径
            string path = Path.GetDirectoryName(targetFileLocation);
            // The working directory is the target's folder, e.g. C:\Apps for C:\Apps\Tool.exe; in
            // the icon location below, ",0" selects the first icon in the target file.
            shortcut.WorkingDirectory = path;
            //设置图标路径
            shortcut.IconLocation = targetFileLocation + ",0";
            //保存快捷方式
            shortcut.Save();
        }
    }
}
