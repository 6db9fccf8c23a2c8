namespace EvraDex.Properties
{
    /// <summary>
    /// Messages that the windows show from code.
    /// </summary>
    internal static class Resources
    {
        internal static string Success => "完了しました。";

        internal static string AlertCloseWindow => "ウィンドウを閉じますか？";

        internal static string TipWindowTitle => "確認";
    }
}
