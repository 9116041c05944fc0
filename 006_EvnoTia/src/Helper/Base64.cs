/*
 * Converts strings to and from Base64 through a given text encoding, with overloads that default
 * to UTF-8. Both directions catch conversion errors and hand back their input unchanged, so a
 * result equal to the input may mean failure.
 */
using System;
using System.Text;

namespace EvnoTia.Helper
{
    /// <summary>  
    /// Base64加密解密 
    /// </summary>  
    public sealed class Base64
    {
        /// <summary>  
        /// 编码  
        /// </summary>  
        /// <param name="encode">编码格式GB2312或UTF-8</param>  
        /// <param name="source">编码前的字符串</param>  
        public static string EncodeBase64(System.Text.Encoding encode, string source)
        {
            string result = string.Empty;
            // GetBytes runs before the try, so an error raised here, such as for a null source,
            // reaches the caller instead of the fallback.
            byte[] bytes = encode.GetBytes(source);
            try
            {
                result = Convert.ToBase64String(bytes);
            }
            catch
            {
                result = source;
            }
            return result;
        }
        /// <summary>  
        /// 默认UTF编码  
        /// </summary>  
        public static string EncodeBase64(string source)
        {
            return EncodeBase64(Encoding.UTF8, source);
        }
        /// <summary>  
        /// 解码  
        /// </summary>  
        public static string DecodeBase64(System.Text.Encoding encode, string result)
        {
            string decode = string.Empty;
            try
            {
                // Text that is not valid Base64 throws here, and the catch returns it as given.
                byte[] bytes = Convert.FromBase64String(result);
                decode = encode.GetString(bytes);
            }
            catch
            {
                decode = result;
            }
            return decode;
        }
        /// <summary>  
        /// 默认UTF编码  
        /// </summary>  
        public static string DecodeBase64(string result)
        {
            return DecodeBase64(Encoding.UTF8, result);
        }
    }
}
