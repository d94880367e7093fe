namespace MoxiEnum {
    /// <summary>
    /// 姿勢初期化結果値
    /// </summary>
    public enum InitializationResult {
        /// <summary>
        /// 初期化完了
        /// </summary>
        Good = 0,
        /// <summary>
        /// キャリブレーションの精度はお低い
        /// </summary>
        Poor = 1,
        /// <summary>
        /// キャリブレーションの精度はおかしいです
        /// </summary>
        Bad = 2
    }
}
