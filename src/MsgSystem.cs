/*
 * Converts message labels between their integer, name and enum forms by overriding MessageObject's
 * lookup methods. GetEnumString casts a number to Label and returns its name. GetEnumNo and
 * GetEnum parse a name back, returning -1 or null if the parse throws.
 */
using QuavoNor;
using System;

public class MsgSystem : MessageObject
{
    // 列挙値の文字列情報を取得
    public override string GetEnumString(int enumNo) { return (Label)enumNo + ""; }
    // 文字列の列挙情報を取得
    public override int GetEnumNo(string enumName)
    {
        // Enum.Parse matches names case-sensitively and also accepts numeric text, so "3" gives 3
        // (PopupBonusCoin), and an undefined number such as "99" comes back as 99 rather than -1.
        try
        {
            Label val = (Label)Enum.Parse(typeof(Label), enumName);
            return (int)val;
        }
        catch
        {
            // -1 stands for any failed parse, including null or empty input, since no label is
            // negative.
            return -1;
        }
    }
    // 文字列から列挙子型を取得
    public override Enum GetEnum(string enumName)
    {
        try
        {
            Label val = (Label)Enum.Parse(typeof(Label), enumName);
            return val;
        }
        catch
        {
            // Callers must check for null, which means the name was not recognised.
            return null;
        }
    }
    public MsgSystem() {}

    // 全メッセージ定義
    public enum Label
    {
        /// <summary>
        /// Values are implicit: PopupLoginBonus is 0 and ItemInfoRoller is 23, so inserting or
        /// reordering entries renumbers every later label. GetEnumString turns numbers outside 0–23
        /// into their digits.
        /// </summary>
        PopupLoginBonus,                    // ログインボーナスポップアップ起動
        PopupAdBonus,                       // 動画視聴ボーナスポップアップ起動
        PopupAdBonusFailed,                 // 動画視聴ボーナス失敗
        PopupBonusCoin,                     // ラジオ付き広告成功時ポップアップ起動
        PopupContinue,                      // 動画視聴コンティニューポップアップ起動
        PopupContinueNoAd,                  // 動画視聴コンティニューできませんポップアップ起動
        PopupContinueError,                 // コンティニューエラー（動画視聴前）のポップアップ起動
        PopupMenuAdView,                    // 動画視聴したかポップアップ起動
        PopupNoCoin,                        // コインが足りませんポップアップ起動
        PopupMovieLoadError,                // 動画視聴エラー(動画視聴後)のポップアップ起動
        PopupQuitApp,                       // アプリ終了確認のポップアップ起動
        PopupRebootCheck,                   // アプリ再起動確認のポップアップ起動
        PopupBuyComplete,                   // 課金成功ポップアップ起動
        PopupBuyRestore,                    // 購入情報復元ポップアップ起動
        PopupBuyNoRestore,                  // 購入情報復元するものがないポップアップ起動
        PopupBuyError,                      // 課金エラーポップアップ起動
        PopupBuyCancel,                     // 課金キャンセルポップアップ起動
        PopupReview00,                      // ロゴレビューポップアップ起動
        PopupReview01,                      // 星評価レビューポップアップ起動

        StoreBuyNoAd,                       // 広告除去ビルド時
        StoreSoldOutNoAd,                   // 広告除去ビルドで商品が売り切れている場合に使う

        ItemInfoInit,                       // 初期情報
        ItemInfoBall,                       // ボール情報
        ItemInfoRoller,                     // ローラー情報
    }
}
