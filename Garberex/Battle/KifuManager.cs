/*
 * Loads kifu data as JSON text assets from one of three asset bundles. initCR must finish first:
 * it waits for the bundle manager, picks the bundle, reads the index, builds the pool of record
 * numbers, and then sets isReady. A load either draws a random number or takes a given one, stores
 * the parsed result and its raw JSON, and hands the result to an optional callback. getLastKifu
 * rebuilds a fresh copy from that JSON.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Garberex.Utility.NotEditor;
using Garberex.Data.Battle;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Battle
{
public class KifuManager : MonoBehaviour
{
  private const string KIFU_ASSETBUNDLE_NAME = "kifu.unity3d";
  private const string KIFU_HARD_ASSETBUNDLE_NAME = "kifuhard.unity3d";
  private const string KIFU_HARD_GENERATED_ASSETBUNDLE_NAME = "kifuhard_generated.unity3d";
  private const string KIFU_INDEX_NAME = "kifu_index";
  private const string KIFU_PREFIX_NAME = "kifu_";
  private KifuIndex kifuIndex;
  private List<int> kifuNumberList;
  private string bundleName;
  private int lastKifuNumber;
  private string lastKifuJson;
  private Kifu kifu;

  public delegate void OnGetKifuCompleteDelegate(Kifu kifu);

  // 新エネミーが登場した時に、新たな棋譜データを増やしたければ、ここに棋譜データタイプを追加し、バンドルのタイプを設定してください
  public enum KifuDataType
  {
    Normal,
    HardManual,
    HardGenerated,
  }

  public bool isReady { get; private set; }
  public int kifuCount { get; private set; }

  public IEnumerator initCR(KifuDataType dataType)
  {
    while (!AssetBundleManager.Instance.isReady)
    {
      yield return null;
    }

    switch (dataType)
    {
    case KifuDataType.Normal:
      this.bundleName = KIFU_ASSETBUNDLE_NAME;
      break;
    case KifuDataType.HardManual:
      this.bundleName = KIFU_HARD_ASSETBUNDLE_NAME;
      break;
    case KifuDataType.HardGenerated:
      this.bundleName = KIFU_HARD_GENERATED_ASSETBUNDLE_NAME;
      break;
    // An unknown type only logs an error, and loading continues with whatever bundleName already
    // holds.
    default:
      Debug.LogError("不明な KifuDataType です: " + dataType);
      break;
    }

    AssetBundleLoadAssetOperation textAssetRequest = AssetBundleManager.LoadAssetAsync(this.bundleName, KIFU_INDEX_NAME, typeof(TextAsset));
    if (textAssetRequest == null)
    {
      Debug.LogError("AssetBundleLoadAssetOperation is null: kifu_index");
      yield break;
    }

    yield return this.StartCoroutine(textAssetRequest);
    TextAsset textAsset = textAssetRequest.GetAsset<TextAsset>();
    if (textAsset == null)
    {
      Debug.LogWarning("kifu_index を読み込めませんでした: kifu_index");
      // On any failure the coroutine ends with isReady still false and kifuCount left at its
      // previous value.
      yield break;
    }

    this.kifuIndex = JsonConvert.DeserializeObject<KifuIndex>(textAsset.text);
    this.initKifuNumberList();

    this.kifuCount = this.kifuIndex.kifuRecordArray.Length;
    this.isReady = true;
  }

  private void initKifuNumberList()
  {
    // Fills the list with 0 to count-1, one entry per index record; for example, 3 records give
    // [0, 1, 2].
    this.kifuNumberList = new List<int>(this.kifuIndex.kifuRecordArray.Length);
    for (int i=0, iMax=this.kifuIndex.kifuRecordArray.Length; i<iMax; i++)
    {
      this.kifuNumberList.Add(i);
    }
  }

  /// <summary>
  /// Draws without replacement: each draw removes the number, and the list is refilled only once it
  /// is empty, so every record is used once before any repeats.
  /// </summary>
  private int getRandomKifuNumber()
  {
    if ((this.kifuNumberList == null) || (this.kifuNumberList.Count == 0))
    {
      this.initKifuNumberList();
    }

    int index = Random.Range(0, this.kifuNumberList.Count);
    int returnValue = this.kifuNumberList[index];
    this.kifuNumberList.RemoveAt(index);
    return returnValue;
  }

  public IEnumerator loadRandomKifuCR(OnGetKifuCompleteDelegate callback)
  {
    yield return this.StartCoroutine(this.loadKifuCR(this.getRandomKifuNumber()));
    // The callback runs even when the load failed, and in that case it receives null.
    if (callback != null)
    {
      callback(this.kifu);
    }
    Debug.Log("棋譜番号: " + this.lastKifuNumber);
  }

  public IEnumerator loadSpecificKifuCR(int kifuNumber, OnGetKifuCompleteDelegate callback)
  {
    yield return this.StartCoroutine(this.loadKifuCR(kifuNumber));
    if (callback != null)
    {
      callback(this.kifu);
    }
    Debug.Log("棋譜番号: " + this.lastKifuNumber);
  }

  private IEnumerator loadKifuCR(int kifuNumber)
  {
    // Cleared first so that a failed load leaves kifu null instead of the previous record;
    // lastKifuNumber is still updated.
    this.kifu = null;
    this.lastKifuNumber = kifuNumber;
    // The number is zero-padded to five digits, so 42 becomes kifu_00042.
    var filename = string.Format("{0}{1:00000}", KIFU_PREFIX_NAME, this.lastKifuNumber);
    AssetBundleLoadAssetOperation textAssetRequest = AssetBundleManager.LoadAssetAsync(this.bundleName, filename, typeof(TextAsset));
    if (textAssetRequest == null)
    {
      Debug.LogError("AssetBundleLoadAssetOperation is null: " + filename);
      yield break;
    }

    yield return this.StartCoroutine(textAssetRequest);
    TextAsset textAsset = textAssetRequest.GetAsset<TextAsset>();
    if (textAsset == null)
    {
      Debug.LogWarning("棋譜を読み込めませんでした: " + filename);
      yield break;
    }

    this.lastKifuJson = textAsset.text;
    this.kifu = JsonConvert.DeserializeObject<Kifu>(this.lastKifuJson);

    // The number from the file name overwrites whatever value of no the JSON held.
    this.kifu.no = this.lastKifuNumber;
  }

  public Kifu getLastKifu()
  {
    if (string.IsNullOrEmpty(this.lastKifuJson))
    {
      Debug.LogError("最後の棋譜がありません");
      return null;
    }

    // Deserializing again returns a new object, so changes a caller made to the earlier Kifu do
    // not carry over.
    this.kifu = JsonConvert.DeserializeObject<Kifu>(this.lastKifuJson);
    this.kifu.no = this.lastKifuNumber;
    return this.kifu;
  }
}
}
