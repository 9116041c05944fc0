/*
 * Holds a title, a user name and password pair, and a use flag that starts true.
 */
namespace EvnoTia.Model
{
    public class ProxyUsePawLoad
    {
        public string popTitle { get; set; }
        //账号
        public string User { get; set; }
        //密码
        public string Password { get; set; }

        public bool useflag { get; set; } = true;

    }
}
