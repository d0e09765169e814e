namespace galverex.Log.Writer
{
    /// <summary>
    /// Log 出力の親クラス
    /// Log 出力クラスはこれを継承して作成してください。
    /// </summary>
    public abstract class LogItemWriter
    {
        /// <summary>
        /// Not set here, so it starts at the enum's zero value; this class never reads it itself.
        /// </summary>
        public LogLevel LogLevel { get; set; }
        /// <summary>
        /// Defaults to true, so a new writer is active until switched off.
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// 準備出来たら true
        /// </summary>
        public abstract bool IsReady { get; }

        /// <summary>
        /// 終了時に呼び出されます。
        /// 開放したい資源があればこの中で開放してください。
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// 開始時に呼び出されます。
        /// </summary>
        public abstract void Open();

        /// <summary>
        /// ログを出力します
        /// </summary>
        /// <param name="logItem">ログの情報</param>
        public abstract void Write(LogItem logItem);
    }
}
