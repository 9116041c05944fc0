/*
 * Carries a request URI string and a save-file URI string.
 */
using System.Net.Http;

namespace Layui.Core.AppHelper
{
	public class DownloadFileInfo
	{
		public string RequestUriString { get; set; }

		public string SaveFileUriString { get; set; }
  
    }
}
