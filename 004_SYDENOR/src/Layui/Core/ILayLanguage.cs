/*
 * Looks up localized values by key and loads language resources from a key, a path or a
 * ResourceDictionary, then refreshes them.
 */
using System.Windows;

namespace Layui.Core
{
	/// <summary>
	/// 语言
	/// </summary>
	public interface ILayLanguage
	{
		object GetValue(string key);

		void LoadResourceKey(string key);

		void LoadPath(string path);

		void LoadDictionary(ResourceDictionary languageDictionary);

		void Refresh();
	}
}
