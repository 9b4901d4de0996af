namespace jp.co.belnoria.impl
{
    // CSVインポートのエラー原因
	public enum PCImportError
	{
		NotFound,           // ファイルがないか壊れているcsvファイル
        NoHeader,           // ヘッダ行が存在しない
		/// <summary>
		/// DuplicateHeader, InvalidEnum: not raised by PCList.Init.
		/// </summary>
		DuplicateHeader,    // ヘッダ行が重複
        Count,              // ヘッダ行の項目数が不一致
		DuplicateKey,       // キー項目が重複
		InvalidFormat,      // 値が不適切
		InvalidEnum,        // 列挙値として認められない
		Constraint,         // ネットワーク検証エラー
		TooMany,            // すべてをあらわす指定が複数行ある
	}
}
