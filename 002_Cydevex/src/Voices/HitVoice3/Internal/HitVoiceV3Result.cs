using System.Runtime.CompilerServices;

using Cydevex.Voices.HitVoice.Interop;

namespace Cydevex.Voices.HitVoice3.Internal;

/// <summary>
/// Values must match the engine's numeric return codes exactly, since results are compared as plain
/// ints.
/// </summary>
public enum HitVoiceV3ErrorCode
{
    HVERR_NO = 0,

    /* 101 〜: 共通エラー */
    HVERR_PARAM = 101,		/* 指定されたパラメータが無効 */
    HVERR_SOHEN = 102,		/* 素片用 .dat ファイル入力エラー */
    HVERR_DICSYS = 103,		/* システム辞書用 .dat ファイル入力エラー */
    HVERR_DICUSR = 104,		/* ユーザー辞書用 .dat ファイル入力エラー */
    HVERR_TOOLONG = 107,	/* 入力文字列が長過ぎて変換できない */
    HVERR_BUFFULL = 108,	/* 出力バッファのサイズ(シリアル音声出力バイト数)が小さ過ぎて出力データを格納しきれない */
    HVERR_FILEIO = 109,		/* 文書ファイルに対する入力エラー、音声ファイル(.wav)に対する出力エラー */
    HVERR_MEMORY = 110,		/* メモリ不足（短過ぎる入力文書は別のエラーになるので注意） */
    HVERR_INVALSYM = 111,	/* 入力文字列に、記号か漢字が１つも含まれていない */
    HVERR_DURDAT = 112,		/* 音素持続時間長制御データが無い[発音の処理速度が定義されていない]もしくは値が異常 */
    HVERR_F0DAT = 113,		/* 基本周波数（声の高さ）制御データが異常値を含んでいる */
    HVERR_EXTRA_SOHEN = 114,	/* 内蔵ボイス素片ファイル以外との読み替えを行った */
    HVERR_SOHEN_WAVE = 115,	/* 音声素片データのデータ長が規定より短い */
    HVERR_CONN_DIFF = 116,	/* 無声音化されていない無声音と濁音の連続 */
    HVERR_SHAREDMEMORY = 117, /* 共用メモリ取得失敗 */

    /* 200 番台: クラス HitVoiceWrapper のエラー */
    /* 201, 302, 303 等 */
    HVERR_NOTBUFSIZE = 201,	/* バッファサイズをリセットしないと変換続行不可(takeoutBuf()の前に16kWave等に変換した) */
    HVERR_NOTINIT = 202,		/* 音声出力の準備(openDevice)が行われていない。 */
    HVERR_NOTTEXT = 203,		/* 音声生成用テキストがセットされていない（ファイル読込みに失敗した、Flash文処理で全行退避[ソート系エディタ向けの仕様])ので変換できない */
    HVERR_WAVEND = 204,		/* Waveby から全ての音声バイトを takeOutBuf で1個ずつ取り出して、もう取り出すものが無い。 */
    HVERR_BUSY = 205,		/* 通常使用上はあり得ないはずだが、変換処理中(変換開始後、変換中の各部に処理が移っている)に、変換処理を(多重に)開始しようとした */

    /* 300 番台: 「ライブラリ」のエラー */
    HVERR_INITLA = 301,		/* UniTokを初期化出来なかった */
    HVERR_INITTTS = 302,	/* 合成エンジンを初期化できなかった */
    HVERR_LAAPI = 303,		/* UniTokの関数からエラー */
    HVERR_TTSAPI = 304,		/* 合成エンジンの関数からエラー */
    HVERR_GETOPT = 305,		/* UniTokの関数からエラー */
    HVERR_SETOPT = 306,		/* UniTokの関数からエラー */

    /* 400 番台: 音声出力デバイス・機器に関連するエラー */
    HVERR_DEVOPEN = 401,		/* 音声出力の準備（openDevice）に入る前に処理が終わった */

    /* 500 番台: ユーザー辞書を処理する「ツール」のエラー */
    HVERR_DICNOTOPEN = 501,	/* ユーザー辞書のファイルオープン失敗 */
    HVERR_READDIC = 502,		/* ユーザー辞書の読み込み失敗 */
    HVERR_WRITEDIC = 503,	/* ユーザー辞書の書き込み失敗 */
    HVERR_HYOKI = 504,		/* 表記が空文字列か、未定義 */
    HVERR_YOMI = 505,		/* 読みが空文字列か全角カナでない */
    HVERR_ACCENT = 506,		/* アクセントが数詞でないか0未満 */
    HVERR_MAXWORD = 507,		/* 登録単語数が上限(2000語）に達しているので、語を登録できない。 */
    HVERR_EXISTWORD = 508,	/* 登録したかった語が既にユーザ辞書に登録されているので、別読みを登録することは出来ない。 */
    HVERR_NOTFOUND = 509,	/* 登録したかった語が未登録のため、修正・削除ができない */

    /* 900 番台: システムに関するエラー */
    HVERR_SYSTEM = 901,		/* システムに関するエラー */
}

public static class HitVoiceV3Result
{
    /// <summary>
    /// Called after each engine call, so it stays inlined on the synthesis path.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    public static void ThrowIfError(in this HitVoiceResult result)
    {
        if (result.result is (int)HitVoiceV3ErrorCode.HVERR_NO)
            return;

        // End of wave data is a normal stop condition while draining output, not a failure.
        if (result.result is (int)HitVoiceV3ErrorCode.HVERR_WAVEND)
            return; //発声終了

        // Adding a word already in the user dictionary is tolerated so repeated registration does
        // not abort.
        if (result.result is (int)HitVoiceV3ErrorCode.HVERR_EXISTWORD)
            return; //辞書追加時の既存単語

        // Every other code, including unknown values, throws; the code itself is not carried in
        // the exception.
        throw new Exception();
    }

    /// <summary>
    /// Lets callers test for a specific code, such as HVERR_WAVEND, without throwing.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    public static bool Match(in this HitVoiceResult result, HitVoiceV3ErrorCode code)
    {
        return result.result == (int)code;
    }
}
