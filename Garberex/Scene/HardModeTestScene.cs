/*
 * Runs a test scene for hard-mode shogi puzzles. Start waits for KomaMovementManager to be ready
 * and copies its movement tables onto the virtual board. It then loads the manual puzzle set,
 * hooks up the drop callback and only then sets isReady. didAppear places a random kifu.
 * onDidDropKoma replays the last response and shows the verdict. The mode buttons reload a puzzle
 * set, and the number controls pick a kifu by index, wrapping within kifuManager.kifuCount. The
 * fields kifu and currentKifuNo are shared by all of these paths.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garberex.Battle;
using Garberex.Battle.Onboard;
using Garberex.Data.Battle;

namespace Garberex.Scene
{
	public class HardModeTestScene : SceneRoot<HardModeTestScene> {
        [SerializeField]
        UILabel labelDebug;

        [SerializeField]
        UILabel labelVersion;

        [SerializeField]
        VirtualBoard virtualBoard;

		[SerializeField]
		KifuManager kifuManager;

        [SerializeField]
        private UILabel labelInput;

        [SerializeField]
        private UILabel labelSeed;

        /// <summary>
        /// Highlight objects that mark which puzzle set is active; loadKifuDataCR shows one and
        /// hides the other.
        /// </summary>
        [SerializeField]
        GameObject hightlightManual;

        [SerializeField]
        GameObject hightlightGenerated;

        /// <summary>
        /// Index of the kifu on display, mirrored in labelInput; the prev, next and submit handlers
        /// change it and then load that kifu.
        /// </summary>
        private int currentKifuNo;

        /// <summary>
        /// Kifu currently placed on the board; startNewKifu sets it to null while it waits, and
        /// onDidDropKoma and doAnswer read its answers.
        /// </summary>
        private Kifu kifu;

        public override void Awake()
        {
            base.Awake();
        }

        IEnumerator Start() {
            //バージョン名表示
            Utility.VersionManager verMan = new Utility.VersionManager ();
            this.labelVersion.text = verMan.loadVersion ();

			//駒移動可能情報の取得完了を待つ
			while(!Utility.SingletonMonoBehaviourAuto<KomaMovementManager> .
				Instance.isReady){
				yield return null;
            }
			this.virtualBoard.komaMovementDic = Utility.SingletonMonoBehaviourAuto <
				KomaMovementManager>.Instance.komaMovementDic;
			this.virtualBoard.komaMovementArray = Utility.SingletonMonoBehaviourAuto <
				KomaMovementManager>.Instance.komaMovementArray;

            // The manual set is the default until a mode button picks another.
            yield return loadKifuDataCR(KifuManager.KifuDataType.HardManual);

            this.virtualBoard.onDidDropKomaCallback = onDidDropKoma;

            this.isReady = true;
        }

        public override void didAppear()
        {
            base.didAppear();
            StartCoroutine(startNewKifu());
        }

        /// <summary>
        /// Chooses by the pressed button's name, so any button not named "ButtonManual" selects the
        /// generated set.
        /// </summary>
        public void onClickMode()
        {
            if (UIButton.current.name == "ButtonManual")
            {
                StartCoroutine(switchMode(KifuManager.KifuDataType.HardManual));
            }
            else
            {
                StartCoroutine(switchMode(KifuManager.KifuDataType.HardGenerated));
            }
        }

        IEnumerator switchMode(KifuManager.KifuDataType dataType)
        {
            // Loading is awaited before the random pick, so the new kifu is drawn from the newly
            // loaded set.
            yield return loadKifuDataCR(dataType);
            StartCoroutine(startNewKifu());
        }

        IEnumerator loadKifuDataCR(KifuManager.KifuDataType dataType)
        {
            // Shows the matching highlight; an unsupported type logs an error and ends without
            // loading anything.
            switch (dataType)
            {
                case KifuManager.KifuDataType.HardManual:
                    hightlightManual.SetActive(true);
                    hightlightGenerated.SetActive(false);
                    break;
                case KifuManager.KifuDataType.HardGenerated:
                    hightlightManual.SetActive(false);
                    hightlightGenerated.SetActive(true);
                    break;
                default:
                    Debug.LogError("未対応の KifuDataType です: " + dataType);
                    yield break;
            }

            yield return StartCoroutine(kifuManager.initCR(dataType));
        }

        /// <summary>
        /// 新しい問題を作って配置
        /// </summary>
        /// <returns>The new kifu.</returns>
        IEnumerator startNewKifu()
        {
            // kifu is cleared first so the loop below waits for the loader's callback, checking
            // once per frame; it does not continue until a kifu arrives.
            labelDebug.text = "スタート";

            kifu = null;
            StartCoroutine(kifuManager.loadRandomKifuCR((Kifu randomKifu)=>{
                kifu = randomKifu;
            }));
            while(kifu == null){
                yield return null;
            }

            virtualBoard.init(kifu);
            virtualBoard.startKomaIncoming();

            // Storing kifu.no lets the prev and next buttons step from the kifu that was just
            // drawn.
            currentKifuNo = kifu.no;
            this.labelInput.text = currentKifuNo.ToString();

            labelSeed.text = string.Format("seed: {0}, step: {1}", kifu.seed, kifu.step);
        }

        /// <summary>
        /// Receives the result of a player's drop. When response candidates are present, only the
        /// last list is used, and each history in it is redone in order. The label then shows the
        /// verdict, and the pieces are unlocked again until the last answer step is reached.
        /// </summary>
        public void onDidDropKoma(bool isCorrect, bool isOute, List<List<HistoryManager.History>> listForHistoryList)
        {
            //応手の手続きは最後の履歴だけ処理する
            if (listForHistoryList != null && listForHistoryList.Count != 0)
            {
                Debug.Log("応手の数: " + listForHistoryList.Count);
                List<HistoryManager.History> listForHistory = listForHistoryList[listForHistoryList.Count - 1];
                foreach (HistoryManager.History history in listForHistory)
                {
                    virtualBoard.redoHistory(history);
                }
            }

            //正解判定
            if (isCorrect)
            {
                // With answers.Length 3, a correct drop while senteDropCounter is 2 shows the
                // solved message; at 0 or 1 it asks for one more move.
                if (virtualBoard.senteDropCounter == kifu.answers.Length - 1)
                {
                    labelDebug.text = "正解!";
                }
                else
                {
                    labelDebug.text = "もう1手";
                }
            }
            else
            {
                labelDebug.text = "不正解!!!!!";

            }

            // Runs whether or not the drop was correct, so the board stays locked only once the
            // final answer step is reached.
            if (virtualBoard.senteDropCounter != kifu.answers.Length - 1)
            {
                virtualBoard.setKomaUserInteractionEnabled(true);
            }
        }

		/// <summary>
		/// Loads the kifu at currentKifuNo; placement happens inside the callback. The lambda's
		/// kifu parameter hides the field, so this.kifu stores it.
		/// </summary>
		private void startSpecificKifu()
		{
            labelDebug.text = "スタート";

            labelInput.text = currentKifuNo.ToString();
            //問題を取得
            StartCoroutine(kifuManager.loadSpecificKifuCR(currentKifuNo, (Kifu kifu) =>
            {
                this.kifu = kifu;

                //問題を配置する
                virtualBoard.init(kifu);
                virtualBoard.startKomaIncoming();

                labelSeed.text = string.Format("seed: {0}, step: {1}", kifu.seed, kifu.step);
            }));
		}

        public void onSubmitId()
        {
            int input;
            if (int.TryParse(labelInput.text, out input))
            {
                // The number is stored before the range check, so an out-of-range entry stays in
                // currentKifuNo: with kifuCount 10, entering 12 shows the error, and a later
                // onClickNextId goes to 13 and wraps to 0.
                currentKifuNo = input;
            }
            else
            {
                labelDebug.text = "問題番号を指定して下さい";
                return;
            }
            if (currentKifuNo < 0 || currentKifuNo >= kifuManager.kifuCount)
            {
                labelDebug.text = "問題番号の指定が不正です";
                return;
            }
			startSpecificKifu();
        }

        public void onClickNextId()
        {
            currentKifuNo++;
            // Wraps forward: with kifuCount 5, index 4 becomes 0.
            if (currentKifuNo >= kifuManager.kifuCount)
            {
                currentKifuNo = 0;
            }
			startSpecificKifu();
        }

        public void onClickPrevId()
        {
            currentKifuNo--;
            // Wraps backward: with kifuCount 5, index 0 becomes 4.
            if (currentKifuNo < 0)
            {
                currentKifuNo = kifuManager.kifuCount - 1;
            }
			startSpecificKifu();
        }

        public void onClickNext()
        {
            StartCoroutine(startNewKifu());
        }

        public void onClickRetry()
        {
            labelDebug.text = "再挑戦";
            // Rebuilds the board from kifuManager's last kifu; the number and seed labels are left
            // as they were.
            virtualBoard.init(kifuManager.getLastKifu());
            virtualBoard.startKomaIncoming();
        }

        public void onClickAnswer()
        {
            StartCoroutine(doAnswer());
        }

        /// <summary>
        /// Replays the solution on a freshly reset board. For each answer it takes the piece by
        /// koma_id, stores its movable positions and drops it at the answer position, promoting it
        /// if nari is set. It then waits one second, finishes the drop and waits another second, so
        /// n answers take about 2n seconds.
        /// </summary>
        public IEnumerator doAnswer()
        {
            labelDebug.text = "答え";
            virtualBoard.init(kifuManager.getLastKifu());
			foreach (Answer answer in kifu.answers){
                Koma dropKoma = virtualBoard.komaList[answer.koma_id];
                dropKoma.storeMovableGridPosList();
                virtualBoard.dropKoma(dropKoma, answer.position, false);
                if (answer.nari)
                {
                    virtualBoard.nariKoma(dropKoma);
                }
                yield return new WaitForSeconds(1f);
                virtualBoard.didDropKoma(dropKoma, false);
                yield return new WaitForSeconds(1f);
            }

            labelDebug.text = "以上";
        }
    }
}
