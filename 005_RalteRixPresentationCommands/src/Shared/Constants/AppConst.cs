/*
 * Holds the program's data root folder, settable, starting at the application's base directory.
 */
using System;

namespace RalteRix.Shared.Constants
{
    public class AppConst
    {
        /// <summary>
        /// 程序数据根目录（默认为程序所在目录）
        /// </summary>
        public static string AppRootPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
    }
}
