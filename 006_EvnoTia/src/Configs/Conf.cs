/*
 * Loads the settings from config.json on the first call to Metadata and keeps that Config in a
 * static field, so every reader, proxyUsePaw included, works on one shared object. Update writes
 * that object back as indented JSON. Reading uses the Replace setting; writing needs no special
 * settings.
 */
using EvnoTia.Model;
using Newtonsoft.Json;

namespace EvnoTia.Configs
{
    /// <summary>
    /// 程序设置：保存在程序目录的 config.json，没有文件时用默认值
    /// </summary>
    public static class Conf
    {
        /// <summary>
        /// 设置文件
        /// </summary>
        public static string FileName { get; set; } = Path.Combine(AppContext.BaseDirectory, "config.json");

        /// <summary>
        /// 代理账号（随设置保存）
        /// </summary>
        public static ProxyUsePawLoad proxyUsePaw => Metadata().proxyUsePaw;

        private static Config config;

        // Replace: lists that Config fills by default are not appended to on load.
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };

        public static Config Metadata()
        {
            // If Load throws on malformed JSON, the field stays null, so the next call tries the
            // file again.
            return config ??= Load();
        }

        internal static Config Load()
        {
            // A missing file gives defaults; nothing is written until Update is called.
            if (!File.Exists(FileName))
            {
                return new Config();
            }
            // Text that deserializes to null, such as the JSON literal null, also falls back to
            // defaults.
            return JsonConvert.DeserializeObject<Config>(File.ReadAllText(FileName), settings) ?? new Config();
        }

        public static void Update()
        {
            // Changing FileName after loading does not reload anything; the cached settings are
            // written to the new file.
            File.WriteAllText(FileName, JsonConvert.SerializeObject(Metadata(), Formatting.Indented));
        }
    }
}
