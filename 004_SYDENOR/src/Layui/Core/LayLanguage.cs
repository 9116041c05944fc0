/*
 * Implements ILayLanguage by passing each call unchanged to the matching static LanguageExtension
 * method, so language lookup, loading and refresh can be used through an instance.
 */
using System.Windows;
using System.Windows.Markup;
using LayUI.Wpf.Extensions;

namespace Layui.Core
{
    public class LayLanguage : ILayLanguage

    {
        public object GetValue(string key) => LanguageExtension.GetValue(key);

        public void LoadDictionary(ResourceDictionary languageDictionary) => LanguageExtension.LoadDictionary(languageDictionary);

        public void LoadPath(string path) => LanguageExtension.LoadPath(path);

        public void LoadResourceKey(string key) => LanguageExtension.LoadResourceKey(key);

        public void Refresh() => LanguageExtension.Refresh();

    }
}
