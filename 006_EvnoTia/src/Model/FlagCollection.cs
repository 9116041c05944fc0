/*
 * Static flags shared across the process, which their comments tie to starting, running and
 * stopping checks; all start false, and any caller can read or set them.
 */
namespace EvnoTia.Model
{
    public static class FlagCollection
    {
        //启动
        public static bool IsVerifing { get; set; } = false;
        //检查线程是否开启
        public static bool CheckerIsAlive { get; set; } = false;
        //是否进行检测
        public static bool isCheck { get; set; } = false;

        //是否要结束check(结束按钮按下）
        public static bool isToStopCheck { get; set; } = false;
        //检测线程是否终结
        public static bool isEndedCheck { get; set; } = false;
        //检测是否真正开始
        public static bool isCheckTrueStart { get; set; } = false;
    }
}
