/*
 * Builds and checks puzzle positions on a VirtualBoard: a KifuGenerator turns a seed and step into
 * a candidate Kifu, and makeKifuOneShot (one player move) or makeKifuHard (two player moves)
 * prunes it and returns it, or returns null at the first failed check. Every search helper works
 * the same way: it applies a move with dropKoma, nariKoma or redoHistory, tests the result with
 * calcIfOute, and undoes it, so the board is back where it started when the helper returns. The
 * pipelines share the filter thresholds and, for the two-move path, workingKifu. Button-driven
 * coroutines show a generated puzzle, replay its answer and restore it from jsonKifu for a retry.
 * generateKifuDataCR collects many results and writes them as JSON files plus an index.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Garberex.Const;
using Garberex.Data.Battle;
using Garberex.Utility;
using UnityEngine;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Battle.Onboard
    {
    public class Automation : MonoBehaviour
        {
        /// <summary>
        /// Thresholds read by the pipelines. minNumOfOuteChoices is compared with the length of
        /// answer.choicePositions, and minNumOfKomas with the count of komas whose mochigoma is
        /// false. numOfTurns picks the pipeline: 1 or 2, with any other value logged as an error.
        /// Awake sets the defaults, and generateKifuDataCR overwrites minNumOfKomas while it runs.
        /// </summary>
        public struct Filter
            {
            public int minNumOfOuteChoices;
            public int minNumOfKomas;
            public int numOfTurns;
            }
        public Filter filter;

        [SerializeField]
        Garberex.Battle.Onboard.VirtualBoard virtualBoard;
        [SerializeField]
        Garberex.Battle.Onboard.KifuGenerator kifuGenerator;
        [SerializeField]
        GameObject testNextButtonObj;
        [SerializeField]
        UILabel testDebugLabel;
        [SerializeField]
        UILabel seedLabel;
        [SerializeField]
        GameObject testAnswerButton;
        [SerializeField]
        GameObject testRetryButton;

        /// <summary>
        /// Kifu being built by makeKifuHard. calcAllAnswerSteps sets it to null when its first
        /// argument is true and no valid answer exists, so the field only holds a kifu after a
        /// successful makeKifuHard.
        /// </summary>
        Garberex.Data.Battle.Kifu workingKifu;

        /// <summary>
        /// virtualBoard.kifu serialized once makeKifu finishes. retryCR deserializes a fresh object
        /// from it, so a retry starts from the generated position whatever moves were played after
        /// it.
        /// </summary>
        string jsonKifu;
        /// <summary>
        /// Holds the last seed drawn. When the show loops end it is the seed that produced the
        /// puzzle on screen, and seedLabel shows it together with storedStep.
        /// </summary>
        int storedSeed;
        int storedStep;
        private GameObject komaPanel;

        [SerializeField]
        Garberex.Utility.SimpleButton makeStepButton;

        /// <summary>
        /// Types whose presence changes the searches. makeKifuOneShot runs the aigoma check only
        /// when a sente koma has one of these types. calcAllEscapeFromOute considers enemy hand
        /// drops only when a koma giving oute has one of them.
        /// </summary>
        private readonly Garberex.Const.KomaType[] projectileKomaTypeArray = { Garberex.Const.KomaType.HISYA, Garberex.Const.KomaType.RYU, Garberex.Const.KomaType.KAKU, Garberex.Const.KomaType.UMA, Garberex.Const.KomaType.KYOUSYA };
        /// <summary>
        /// Types that convertNariToKin swaps for a KIN taken from the enemy's hand.
        /// </summary>
        private readonly Garberex.Const.KomaType[] candidateToConvertToKin = { Garberex.Const.KomaType.TOKIN, Garberex.Const.KomaType.NARIGIN, Garberex.Const.KomaType.NARIKEI, Garberex.Const.KomaType.NARIKYOU };

        [SerializeField]
        private KifuGenerateModeDialog kifuGeneratorModeDialog;

        void OnEnable()
            {
            NotEditor.Debug.Log("OnEnable ()");
            }

        /// <summary>
        /// Defaults are set here, before any button handler reads filter. komaPanel is looked up by
        /// name, so a scene object called "KomaPanel" must exist; otherwise GameObject.Find returns
        /// null and later SetActive calls throw.
        /// </summary>
        void Awake()
            {
            filter.minNumOfOuteChoices = 1;
            filter.minNumOfKomas = 3;
            filter.numOfTurns = 2;
            // The callback is wired here, so onDidDropKoma runs for every koma dropped on the
            // board.
            virtualBoard.onDidDropKomaCallback = onDidDropKoma;
            komaPanel = GameObject.Find("KomaPanel");
            }

        public void onTestNextButtonClickHandler()
            {
            // The button is hidden so no second generation can start while this one runs.
            // onDidDropKoma and onAnswerTestButtonClickHandler show it again.
            testNextButtonObj.SetActive(false);
            StartCoroutine(makeKifu());
            }

        /// <summary>
        /// Chooses the generator by filter.numOfTurns: 1 runs showTrueKifu1 and 2 runs
        /// showTrueKifu2. Any other value only logs an error, and the current board kifu is still
        /// serialized.
        /// </summary>
        IEnumerator makeKifu()
            {
            if (filter.numOfTurns == 1)
                {
                yield return StartCoroutine(showTrueKifu1());
                NotEditor.Debug.Log("1手詰め問題生成完了");
                }
            else if (filter.numOfTurns == 2)
                {
                yield return StartCoroutine(showTrueKifu2());
                NotEditor.Debug.Log("3手詰め問題生成完了");
                }
            else
                {
                NotEditor.Debug.LogError("未対応のプレイヤーターン数です: " + filter.numOfTurns);
                }

            // Taken after generation has restored the board to the puzzle's start, so retryCR can
            // rebuild that start position.
            jsonKifu = JsonConvert.SerializeObject(virtualBoard.kifu);
            }

        /// <summary>
        /// The label is set and one frame is yielded so the UI can draw before the search starts.
        /// The do-while loop then runs inside a single frame, with no limit on tries, until
        /// makeKifuOneShot accepts a seed and step. The buttons and focus are then set up for play.
        /// </summary>
        IEnumerator showTrueKifu1()
            {
            Profiler.maxNumberOfSamplesPerFrame = -1;
            komaPanel.gameObject.SetActive(false);
            testDebugLabel.text = "問題作成中";
            yield return null;
            // Ticks is a long, and the int cast keeps only its low 32 bits, so each run is seeded
            // from the clock rather than repeating the same sequence.
            UnityEngine.Random.seed = (int)System.DateTime.Now.Ticks;
            do
                {
                // The int overload of Random.Range excludes its upper bound, so the seed can be
                // any int except int.MaxValue and the step is 0 to 9.
                storedSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
                storedStep = UnityEngine.Random.Range(0, 10);

                }
            while (makeKifuOneShot(storedSeed, storedStep) == null);
            testDebugLabel.text = "開始!";
            seedLabel.text = string.Format("1手詰めシード番号: 【{0} : {1}】", storedSeed, storedStep);
            Garberex.Utility.SingletonMonoBehaviour<BoardTilesManager>.Instance.updateFocus(virtualBoard.kifu.focus);
            testAnswerButton.SetActive(true);
            testRetryButton.SetActive(false);
            komaPanel.gameObject.SetActive(true);
            }
        /// <summary>
        /// Same flow as showTrueKifu1, but uses makeKifuHard, which passes filter.numOfTurns to the
        /// generator and needs a two-move answer.
        /// </summary>
        IEnumerator showTrueKifu2()
            {
            Profiler.maxNumberOfSamplesPerFrame = -1;

            komaPanel.gameObject.SetActive(false);
            testDebugLabel.text = "問題作成中";
            yield return null;
            UnityEngine.Random.seed = (int)System.DateTime.Now.Ticks;
            do
                {
                storedSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
                storedStep = UnityEngine.Random.Range(0, 10);

                }
            while (makeKifuHard(storedSeed, storedStep) == null);
            testDebugLabel.text = "開始!";
            seedLabel.text = string.Format("3手詰めシード番号: 【{0} : {1}】", storedSeed, storedStep);
            Garberex.Utility.SingletonMonoBehaviour<BoardTilesManager>.Instance.updateFocus(virtualBoard.kifu.focus);
            testAnswerButton.SetActive(true);
            testRetryButton.SetActive(false);
            komaPanel.gameObject.SetActive(true);
            }

        public void onRetryButtonClick()
            {
            StartCoroutine(retryCR());
            }
        /// <summary>
        /// The panel is hidden for one frame before virtualBoard.init rebuilds the board from
        /// jsonKifu, then shown again with the Answer button enabled and Retry hidden.
        /// </summary>
        IEnumerator retryCR()
            {
            komaPanel.gameObject.SetActive(false);
            yield return null;
            virtualBoard.init(JsonConvert.DeserializeObject<Garberex.Data.Battle.Kifu>(this.jsonKifu));
            komaPanel.gameObject.SetActive(true);
            testDebugLabel.text = "開始!";
            testAnswerButton.SetActive(true);
            testRetryButton.SetActive(false);
            }

        /// <summary>
        /// Called by virtualBoard after the player drops a koma. If the board passes any history
        /// lists, the first one is replayed. A correct move ends the puzzle only when
        /// senteDropCounter equals numOfTurns - 1; for example, with numOfTurns 2 the counter must
        /// be 1. Any other correct move clears the label, re-enables interaction and returns
        /// without touching the buttons. A wrong move always ends the puzzle.
        /// </summary>
        public void onDidDropKoma(bool isCorrect, bool isOute, List<List<HistoryManager.History>> listForHistoryList)
            {
            if (listForHistoryList != null && listForHistoryList.Count > 0)
                {
                var historyArray = listForHistoryList[0];
                foreach (var history in historyArray)
                    {
                    virtualBoard.redoHistory(history);
                    }
                }
            if (isCorrect)
                {
                if (virtualBoard.senteDropCounter == filter.numOfTurns - 1)
                    {
                    testDebugLabel.text = "正解!";
                    }
                else
                    {
                    testDebugLabel.text = string.Empty;
                    virtualBoard.setKomaUserInteractionEnabled(true);
                    return;
                    }
                }
            else
                {
                testDebugLabel.text = "不正解!!!!!";
                }
            // Reached on a final correct move or any wrong one: Next and Retry become available
            // and Answer is hidden.
            testNextButtonObj.SetActive(true);
            testAnswerButton.SetActive(false);
            testRetryButton.SetActive(true);
            }

        public void onMakeKifuClickHandler()
            {
            StartCoroutine(testMakeKifu());
            }

        /// <summary>
        /// Walks every step value from int.MinValue and, for each, every seed from int.MinValue
        /// upward, in order. It yields only after a kifu passes, then waits for makeStepButton
        /// before moving on. Runs of rejected seeds therefore execute back to back within one
        /// frame.
        /// </summary>
        public IEnumerator testMakeKifu()
            {
            makeStepButton.gameObject.SetActive(false);
            yield return null;
            var randomStep = int.MinValue;

            while (randomStep < int.MaxValue)
                {
                var randomSeed = int.MinValue;

                while (randomSeed < int.MaxValue)
                    {
                    var kifu = makeKifuOneShot(randomSeed, randomStep);
                    if (kifu == null)
                        {
                        }
                    else
                        {
                        makeStepButton.gameObject.SetActive(true);
                        makeStepButton.reset();
                        while (!makeStepButton.isClicked)
                            {
                            yield return null;
                            }
                        makeStepButton.gameObject.SetActive(false);
                        yield return null;
                        }
                    randomSeed++;
                    }
                randomStep++;
                }

            }


        /// <summary>
        /// Optionally logs the message, then shows makeStepButton and yields each frame until its
        /// isClicked is set. The button is reset first so an earlier click does not end the wait at
        /// once.
        /// </summary>
        IEnumerator waitForUser(string debugMessage = null)
            {
            if (!string.IsNullOrEmpty(debugMessage))
                {
                NotEditor.Debug.Log(debugMessage);
                }


            makeStepButton.reset();
            makeStepButton.gameObject.SetActive(true);
            while (!makeStepButton.isClicked)
                {
                yield return null;
                }
            makeStepButton.gameObject.SetActive(false);
            }

        public void generateKifuData()
            {
            // Batch mode using makeKifuOneShot; 1000 is the number of kifu to collect before
            // writing.
            StartCoroutine(generateKifuDataCR(false, 1000));
            }
        public void generateKifuDataHard()
            {
            // Batch mode using makeKifuHard; 200 is the number of kifu to collect before writing.
            StartCoroutine(generateKifuDataCR(true, 200));
            }
        /// <summary>
        /// Enumerates seeds and steps in a fixed order, so the same generator gives the same batch
        /// each time. It keeps every kifu the chosen pipeline returns, yields one frame after each
        /// success, and when counter reaches numOfKifu writes them all through writeKifuData and
        /// stops.
        /// </summary>
        public IEnumerator generateKifuDataCR(bool isHard, int numOfKifu)
            {
            List<Garberex.Data.Battle.Kifu> kifuList = new List<Data.Battle.Kifu>(numOfKifu);
            int counter = 0;
            var randomStep = int.MinValue;

            while (randomStep < int.MaxValue)
                {
                var randomSeed = int.MinValue;

                while (randomSeed < int.MaxValue)
                    {
                    // The panel is hidden while a candidate is checked and shown again only after
                    // a success, so the player does not see the positions that were rejected.
                    komaPanel.SetActive(false);
                    Garberex.Data.Battle.Kifu kifu = null;
                    if (isHard)
                        {
                        filter.minNumOfKomas = 3;
                        kifu = makeKifuHard(randomSeed, randomStep);
                        }
                    else
                        {
                        // The easy threshold cycles with counter: 0 gives 3, 1 gives 4, 2 gives 5,
                        // 3 gives 6, and 4 gives 3 again. Counter only grows on success, so a
                        // threshold stays in force until some kifu meets it. filter.minNumOfKomas
                        // keeps the last value after the batch ends.
                        filter.minNumOfKomas = 3 + (counter % 4);
                        kifu = makeKifuOneShot(randomSeed, randomStep);
                        }

                    if (kifu == null)
                        {
                        }
                    else
                        {
                        kifuList.Add(kifu);
                        komaPanel.SetActive(true);
                        NotEditor.Debug.Log(counter + "問目生成");

                        yield return null;
                        counter++;
                        if (counter >= numOfKifu)
                            {
                            writeKifuData(kifuList, isHard);
                            NotEditor.Debug.Log("終了");
                            yield break;
                            }

                        }
                    randomSeed++;
                    }
                randomStep++;
                }
            }

        /// <summary>
        /// Writes each kifu to &lt;current
        /// directory&gt;/Assets/bundle/&lt;outDir&gt;/kifu_NNNNN.json and then a kifu_index.json
        /// that summarizes them. FileInfo.CreateText overwrites existing files and throws
        /// DirectoryNotFoundException if the folder does not exist, so the output folder must be
        /// created beforehand.
        /// </summary>
        public void writeKifuData(List<Garberex.Data.Battle.Kifu> kifuList, bool isHard)
            {
            string outDir;
            string indexFinename = "kifu_index.json";
            if (isHard)
                {
                outDir = "kifuhard_generated";
                }
            else
                {
                outDir = "kifu";
                }
            List<Garberex.Data.Battle.KifuRecord> kifuRecordList = new List<Data.Battle.KifuRecord>(kifuList.Count);
            string outDirPath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(System.Environment.CurrentDirectory, "Assets"), "bundle"), outDir);
            NotEditor.Debug.Log("出力先: " + outDirPath);
            for (int i = 0, max = kifuList.Count; i < max; i++)
                {
                var json = JsonConvert.SerializeObject(kifuList[i]);
                // The format pads the index to five digits, so i = 7 gives kifu_00007.json; an
                // index of 100000 or more just gets more digits.
                var filename = System.IO.Path.Combine(outDirPath, string.Format("kifu_{0:00000}.json", i));
                var fileInfo = new System.IO.FileInfo(filename);
                using (var sw = fileInfo.CreateText())
                    {
                    sw.Write(json);
                    }
                Garberex.Data.Battle.KifuRecord record = new Data.Battle.KifuRecord();
                record.id = i;
                // Only the first answer is read. Two-move kifu from makeKifuHard never run
                // calcOuteChoices, so their choicePositions stay null and they are recorded with 0
                // choices.
                if (kifuList[i].answers[0].choicePositions != null)
                    {
                    record.choices = kifuList[i].answers[0].choicePositions.Length;
                    }
                else
                    {
                    record.choices = 0;
                    }
                // Sente hand pieces count as mochigoma, enemy hand pieces are not counted, and
                // board pieces are split by side. For example, 2 sente board pieces, 3 enemy board
                // pieces and 1 sente hand piece give a komaTotal of 6.
                foreach (var komaInfo in kifuList[i].komas)
                    {
                    if (komaInfo.mochigoma)
                        {
                        if (komaInfo.sente)
                            {
                            record.mochigoma++;
                            }
                        }
                    else
                        {
                        if (komaInfo.sente)
                            {
                            record.playerTotal++;
                            }
                        else
                            {
                            record.enemyTotal++;
                            }
                        }
                    }
                record.komaTotal = record.playerTotal + record.enemyTotal + record.mochigoma;
                kifuRecordList.Add(record);
                }
            // The index is written only after every kifu file, and record.id matches the number in
            // each file name.
            var kifuIndex = new Garberex.Data.Battle.KifuIndex();
            kifuIndex.kifuRecordArray = kifuRecordList.ToArray();
            var indexJson = JsonConvert.SerializeObject(kifuIndex);
            var indexFilename = System.IO.Path.Combine(outDirPath, indexFinename);
            var indexFileInfo = new System.IO.FileInfo(indexFilename);
            using (var sw = indexFileInfo.CreateText())
                {
                sw.Write(indexJson);
                }
            }

        /// <summary>
        /// One-move pipeline. It generates a kifu, loads it on the board, and then, checking after
        /// each step: requires minNumOfKomas board pieces, keeps OU's diagonals visible, removes
        /// sente pieces already reaching OU, strips pieces the mate does not need, settles the
        /// promote-or-not duplicate, swaps promoted pieces for KIN, and rejects positions that
        /// start in oute, have several answers, allow an aigoma, leave hand pieces unused, or have
        /// too few oute choices. Any failure returns null and leaves the rejected position on the
        /// board.
        /// </summary>
        public Garberex.Data.Battle.Kifu makeKifuOneShot(int randomSeed, int randomStep)
            {
            Garberex.Data.Battle.Kifu kifu = kifuGenerator.generateKifu(randomSeed, randomStep, 1);
            virtualBoard.init(kifu);
            // Counts board pieces of both sides, OU included. Hand pieces are excluded because
            // mochigoma is true for them.
            if (kifu.komas.Where(komaInfo => komaInfo.mochigoma == false).Count() < filter.minNumOfKomas)
                {
                NotEditor.Debug.Log("指定最低コマ数に満たないためスキップします 1");
                return null;
                }
            if (!calcIfOuKeepsInViewRect())
                {
                return null;
                }
            // Any sente board piece that can already reach OU is moved into the enemy's hand, so
            // the puzzle does not open with OU attacked. That can lower the board count, hence the
            // second check below.
            calcRemovingOuteKoma();
            virtualBoard.refresh();
            if (kifu.komas.Where(komaInfo => komaInfo.mochigoma == false).Count() < filter.minNumOfKomas)
                {
                NotEditor.Debug.Log("指定最低コマ数に満たないためスキップします 2");
                return null;
                }

            // calcAnswer is called with its default false argument, so it returns an empty list
            // rather than null when aigoma blocks a piece.
            List<HistoryManager.History[]> answers = calcAnswer();
            if (answers.Count == 0)
                {
                return null;
                }
            NotEditor.Debug.Log("randomSeed: " + randomSeed + ", randomStep: " + randomStep);
            // With exactly one answer, removal must keep that exact answer. With several,
            // calcUnnecessaryKoma gets null and accepts any remaining mate.
            if (answers.Count == 1)
                {
                calcUnnecessaryKoma(kifu, answers[0]);
                }
            else
                {
                calcUnnecessaryKoma(kifu, null);
                }
            if (kifu.komas.Where(komaInfo => komaInfo.mochigoma == false).Count() < filter.minNumOfKomas)
                {
                NotEditor.Debug.Log("指定最低コマ数に満たないためスキップします 3");
                return null;
                }

            answers = calcAnswer();
            // When two answers differ only in whether the same koma promotes, the koma is promoted
            // from the start so that only one answer remains. KomaNariDic lookup throws for a type
            // with no entry; that exception is caught and the candidate rejected.
            var nariKoma = checkIfNariAndNotAnswer(answers);
            if (nariKoma != null)
                {
                NotEditor.Debug.Log("同じコマで成っても成らなくても正解になる");
                try
                    {
                    nariKoma.info.koma_type = Garberex.Const.ConstKoma.KomaNariDic[nariKoma.info.koma_type];
                    }
                catch (System.Exception e)
                    {
                    NotEditor.Debug.LogError(e);
                    return null;
                    }
                answers = calcAnswer();
                NotEditor.Debug.Log("最初から成りにした場合の正解数: " + answers.Count);
                if (answers.Count == 0)
                    {
                    NotEditor.Debug.Log("最初から成りにした結果、答えが無くなった");
                    return null;
                    }
                }
            // The swap changes piece types, so the answers are recomputed before the uniqueness
            // and oute checks below read them.
            convertNariToKin(kifu);
            answers = calcAnswer();
            if (calcIfOute())
                {
                NotEditor.Debug.Log("いろいろやったが開幕王手になってしまうのでNG");
                return null;
                }
            if (answers.Count > 1)
                {
                NotEditor.Debug.Log("答えが複数あるためスキップします");
                return null;
                }
            // When a sente koma of a listed type exists, the single answer is played and
            // calcIfAigomaAvailable tests whether an enemy hand drop escapes. undo is called
            // before the result is checked, and any escaping drop rejects the position.
            var projectileKomaArray = kifu.komas.Where(komaInfo => komaInfo.sente && projectileKomaTypeArray.Contains(komaInfo.koma_type));
            if (projectileKomaArray.Count() > 0)
                {
                NotEditor.Debug.Log("飛び道具があるので合駒チェックします");
                HistoryManager.History[] answerHistoryArray = answers[0];
                foreach (var answerHistory in answerHistoryArray)
                    {
                    virtualBoard.redoHistory(answerHistory);
                    }
                var aigomaHistoryList = calcIfAigomaAvailable();
                virtualBoard.undo();
                if (aigomaHistoryList != null)
                    {
                    return null;
                    }
                }

            virtualBoard.refresh();
            int numSenteMochigoma = kifu.komas.Where(komaInfo => komaInfo.sente && komaInfo.mochigoma).Count();
            // After pruning, a one-move answer should use up every sente hand piece, so any
            // remainder rejects the candidate.
            if (checkIfKomaAmari(answers, numSenteMochigoma))
                {
                NotEditor.Debug.LogWarning("駒余りなのでスキップします。 1手詰めの場合は、先の不要な駒削除処理の結果、余ることはないはず。");
                return null;
                }
            HistoryManager.History[] answerStep = answers[0];
            if (answerStep.Length > 2)
                {
                NotEditor.Debug.LogWarning("答えの手順数が2を超えています");
                return null;
                }
            // CAPTURE histories are skipped and NARI only sets nari. Any other action (MOVE or
            // DROP) supplies koma_id and destination; if several appear, the last one wins.
            Garberex.Data.Battle.Answer answer = new Data.Battle.Answer();
            foreach (var action in answerStep)
                {
                if (action.actionType == HistoryManager.ActionType.CAPTURE)
                    {
                    continue;
                    }
                if (action.actionType == HistoryManager.ActionType.NARI)
                    {
                    answer.nari = true;
                    }
                else
                    {
                    answer.koma_id = action.koma.info.koma_id;
                    answer.position = action.destPosition;
                    }
                }
            // choicePositions always starts with answer.position, so its length is at least 1 and
            // the default minNumOfOuteChoices of 1 never rejects.
            calcOuteChoices(kifu, answer);
            if (answer.choicePositions.Length < this.filter.minNumOfOuteChoices)
                {
                NotEditor.Debug.Log("王手最低候補数に満たないためスキップします");
                return null;
                }
            // seed and step are stored so the same kifu can be regenerated from the index.
            kifu.answers = new Data.Battle.Answer[1] { answer };
            kifu.seed = randomSeed;
            kifu.step = randomStep;
            return kifu;
            }

        /// <summary>
        /// Applies only when there are exactly two answers. It takes the first MOVE in the first
        /// answer and returns that koma when the second answer moves the same koma to the same
        /// square after a NARI has been seen. isNari is not reset between the two loops, so a NARI
        /// in the first answer before its MOVE also counts. Otherwise it returns null.
        /// </summary>
        private Koma checkIfNariAndNotAnswer(List<HistoryManager.History[]> answerHistoryArrayList)
            {
            if (answerHistoryArrayList.Count != 2)
                {
                return null;
                }
            bool isNari = false;
            Koma fromKoma = null;
            GridPosition fromPos = new Data.Battle.GridPosition(-1, -1);
            foreach (var history in answerHistoryArrayList[0])
                {
                if (history.actionType == HistoryManager.ActionType.NARI)
                    {
                    isNari = true;
                    }
                else if (history.actionType == HistoryManager.ActionType.MOVE)
                    {
                    fromKoma = history.koma;
                    fromPos = history.destPosition;
                    break;
                    }
                }
            if (fromKoma == null)
                {
                return null;
                }
            foreach (var history in answerHistoryArrayList[1])
                {
                if (history.actionType == HistoryManager.ActionType.NARI)
                    {
                    isNari = true;
                    }
                else if (isNari && history.actionType == HistoryManager.ActionType.MOVE && fromKoma == history.koma && fromPos == history.destPosition)
                    {
                    return fromKoma;
                    }
                }
            return null;
            }

        /// <summary>
        /// Two-move pipeline. It follows the first checks of makeKifuOneShot, then requires
        /// calcAllAnswerSteps to find mates in strict mode, prunes unnecessary pieces with
        /// calcUnnecessaryKomaHard, demands exactly one answer sequence with no leftover hand
        /// pieces, and stores one Answer per player move. The elapsed time is logged.
        /// </summary>
        public Garberex.Data.Battle.Kifu makeKifuHard(int randomSeed, int randomStep)
            {
            System.DateTime s = System.DateTime.Now;
            workingKifu = kifuGenerator.generateKifu(randomSeed, randomStep, filter.numOfTurns);
            virtualBoard.init(workingKifu);
            if (workingKifu.komas.Where(komaInfo => komaInfo.mochigoma == false).Count() < filter.minNumOfKomas)
                {
                NotEditor.Debug.Log("指定最低コマ数に満たないためスキップします 1");
                workingKifu = null;
                return null;
                }
            if (!calcIfOuKeepsInViewRect())
                {
                workingKifu = null;
                return null;
                }
            calcRemovingOuteKoma();
            virtualBoard.refresh();
            if (workingKifu.komas.Where(komaInfo => komaInfo.mochigoma == false).Count() < filter.minNumOfKomas)
                {
                NotEditor.Debug.Log("指定最低コマ数に満たないためスキップします 2");
                workingKifu = null;
                return null;
                }

            NotEditor.Debug.Log("randomSeed: " + randomSeed + ", randomStep: " + randomStep);
            // Both flags true: no answer clears workingKifu, and every enemy reply is checked.
            // That is why the branch at the null result below can return null without clearing
            // workingKifu itself.
            List<List<HistoryManager.History[]>> answerStepList = calcAllAnswerSteps(true, true);
            if (answerStepList != null && answerStepList.Count > 0)
                {
                NotEditor.Debug.Log("詰めることができます。答えの数: " + answerStepList.Count);
                }
            else
                {
                workingKifu = null;
                return null;
                }
            List<HistoryManager.History[]> answers = null;
            // Only a unique sequence is passed as the one to preserve; with several, any surviving
            // mate is accepted while removing pieces.
            if (answerStepList != null && answerStepList.Count == 1)
                {
                answers = answerStepList[0];
                }
            calcUnnecessaryKomaHard(workingKifu, answers);
            answerStepList = calcAllAnswerSteps(true, true);
            if (answerStepList != null && answerStepList.Count > 0)
                {
                NotEditor.Debug.Log("不要な駒を除去した場合の答えの数: " + answerStepList.Count);
                }
            else
                {
                NotEditor.Debug.Log("厳密チェックの結果答え無し");
                return null;
                }

            if (answerStepList.Count != 1)
                {
                NotEditor.Debug.Log("答えが一つではありませんでした");
                workingKifu = null;
                return null;
                }
            virtualBoard.refresh();
            int numSenteMochigoma = workingKifu.komas.Where(komaInfo => komaInfo.sente && komaInfo.mochigoma).Count();
            if (checkIfKomaAmari(answerStepList[0], numSenteMochigoma))
                {
                NotEditor.Debug.Log("駒余りなのでスキップします");
                workingKifu = null;
                return null;
                }
            // answerStepList[0] holds the player's oute move and the player's mating move; enemy
            // replies are not stored, so the kifu gets two Answer entries.
            List<Garberex.Data.Battle.Answer> answerList = new List<Garberex.Data.Battle.Answer>(2) { };
            foreach (var answerStep in answerStepList[0])
                {
                Garberex.Data.Battle.Answer answer = new Data.Battle.Answer();
                foreach (var action in answerStep)
                    {
                    if (action.actionType == HistoryManager.ActionType.CAPTURE)
                        {
                        continue;
                        }
                    if (action.actionType == HistoryManager.ActionType.NARI)
                        {
                        answer.nari = true;
                        }
                    else
                        {
                        answer.koma_id = action.koma.info.koma_id;
                        answer.position = action.destPosition;
                        }
                    }
                answerList.Add(answer);
                }

            workingKifu.answers = answerList.ToArray();
            workingKifu.seed = randomSeed;
            workingKifu.step = randomStep;
            System.DateTime e = System.DateTime.Now;
            System.TimeSpan diff = e - s;
            NotEditor.Debug.Log(string.Format("問題作成時間: {0} 秒", diff.TotalSeconds));
            return workingKifu;
            }

        /// <summary>
        /// 1手で詰む場合を除き、すべての答え手順を算出する
        /// </summary>
        /// <returns>すべての答え手順</returns>
        /// <param name="isNullWorkingKifuIfNoAnswer">答えが無い場合にworkingKifuをnullにする</param>
        /// <param name="isStrict">応手が複数ある場合も検証する</param>
        private List<List<HistoryManager.History[]>> calcAllAnswerSteps(bool isNullWorkingKifuIfNoAnswer = true, bool isStrict = true)
            {
            // Returns every two-move answer as a list of [oute move, mating move]. A position that
            // already has a one-move mate, or where calcAnswer reports aigoma (null), is rejected.
            // Each oute from calcOuteHistory is played and every enemy reply is tried. In strict
            // mode, one oute with several replies that still yields a mate, or a reply for which
            // calcAnswer returns null, marks the whole position invalid and null is returned.
            virtualBoard.refresh();
            List<HistoryManager.History[]> answers1 = calcAnswer(true);
            if (answers1 == null || answers1.Count != 0)
                {
                NotEditor.Debug.Log("1手で詰めることができるか合駒利かずです");
                if (isNullWorkingKifuIfNoAnswer)
                    {
                    workingKifu = null;
                    }
                return null;
                }
            List<List<HistoryManager.History[]>> answerStepList = new List<List<HistoryManager.History[]>>();
            List<HistoryManager.History[]> answerOuteList = calcOuteHistory();
            int numAnswerOuteChoice = 0;
            bool isInvalidCandidate = false;
            foreach (HistoryManager.History[] answerOuteStep in answerOuteList)
                {
                foreach (var answerOute in answerOuteStep)
                    {
                    virtualBoard.redoHistory(answerOute);
                    }
                virtualBoard.refresh();

                List<List<HistoryManager.History>> listForHistoryList = calcAllEscapeFromOute();
                bool isFoundSameAnswerForAigomaChoice = false;
                // Without strict mode, oute moves that allow more than one reply are skipped
                // instead of checked.
                if (listForHistoryList.Count == 1 || isStrict)
                    {
                    foreach (var listForHistory in listForHistoryList)
                        {
                        foreach (var history in listForHistory)
                            {
                            virtualBoard.redoHistory(history);
                            }
                        answers1 = calcAnswer(true);
                        // Null means calcAnswer found a mate next to an aigoma escape for the same
                        // koma, so the whole position is rejected rather than this reply alone.
                        if (answers1 == null)
                            {
                            isInvalidCandidate = true;
                            }
                        else if (answers1.Count == 0)
                            {
                            }
                        else
                            {
                            foreach (HistoryManager.History[] answer1 in answers1)
                                {
                                numAnswerOuteChoice++;
                                List<HistoryManager.History[]> answerStep = new List<HistoryManager.History[]>(2) { };
                                answerStep.Add(answerOuteStep);
                                answerStep.Add(answer1);
                                answerStepList.Add(answerStep);
                                }
                            isFoundSameAnswerForAigomaChoice = true;
                            }
                        // The reply is undone in reverse order. The list is then reversed back
                        // because listForHistoryList is iterated again and its order must stay the
                        // applied order.
                        listForHistory.Reverse();
                        foreach (var history in listForHistory)
                            {
                            virtualBoard.undoHistory(history);
                            }
                        listForHistory.Reverse();
                        if (isInvalidCandidate)
                            {
                            break;
                            }
                        }

                    }

                // In strict mode a mate is only accepted after an oute with exactly one reply. If
                // several replies exist and any of them is mated, the position is rejected.
                if (isStrict && listForHistoryList.Count > 1 && isFoundSameAnswerForAigomaChoice)
                    {
                    isInvalidCandidate = true;
                    }

                // answerOuteStep is the same array stored in answerStepList, so after the
                // reverse-order undo it is reversed back; otherwise the stored step would replay
                // backwards.
                System.Array.Reverse(answerOuteStep);
                foreach (var answerOute in answerOuteStep)
                    {
                    virtualBoard.undoHistory(answerOute);
                    }
                System.Array.Reverse(answerOuteStep);

                if (isInvalidCandidate)
                    {
                    break;
                    }
                }
            if (numAnswerOuteChoice == 0 || isInvalidCandidate)
                {
                if (isNullWorkingKifuIfNoAnswer)
                    {
                    workingKifu = null;
                    }
                return null;
                }
            return answerStepList;
            }

        /// <summary>
        /// Leftover count is the starting sente hand pieces plus captures minus drops over the
        /// player's steps; any nonzero value means pieces are left over. For example, 1 hand piece,
        /// 1 capture and 1 drop gives 1, which is leftover; 1 hand piece and 1 drop with no capture
        /// gives 0.
        /// </summary>
        private bool checkIfKomaAmari(List<HistoryManager.History[]> answerSteps, int numSenteMochigoma)
            {
            int numDrop = 0;
            int numCapture = 0;
            int stepCounter = 1;
            foreach (HistoryManager.History[] historyArray in answerSteps)
                {
                NotEditor.Debug.Log("答え手順: " + stepCounter);
                stepCounter++;
                foreach (HistoryManager.History history in historyArray)
                    {
                    NotEditor.Debug.Log("答え履歴: " + history.actionType);
                    if (history.actionType == HistoryManager.ActionType.CAPTURE)
                        {
                        numCapture++;
                        }
                    else if (history.actionType == HistoryManager.ActionType.DROP)
                        {
                        numDrop++;
                        }
                    }
                }
            NotEditor.Debug.Log(string.Format("最初の持ち駒数: {0}, ドロップした持ち駒数: {1}, キャプチャした駒数: {2}", numSenteMochigoma, numDrop, numCapture));
            return 0 != numSenteMochigoma + numCapture - numDrop;
            }

        public List<HistoryManager.History> calcIfAigomaAvailable()
            {
            // The first enemy hand piece is used; ToArray()[0] throws IndexOutOfRangeException
            // when the enemy has none. Each square from storeMovableGridPosList(true) is tried,
            // and the first drop that ends the oute is undone and its history returned. Null means
            // no drop escapes.
            Koma enemyKoma = virtualBoard.komaList.Values.Where(koma => koma.info.sente == false && koma.info.mochigoma == true).ToArray()[0];
            List<Garberex.Data.Battle.GridPosition> movalePosList = enemyKoma.storeMovableGridPosList(true);
            foreach (var movablePos in movalePosList)
                {
                virtualBoard.dropKoma(enemyKoma, movablePos);
                if (calcIfOute())
                    {
                    virtualBoard.undo();
                    }
                else
                    {
                    NotEditor.Debug.LogWarning("合駒による王手回避が可能");
                    return virtualBoard.undo();
                    }
                }
            NotEditor.Debug.Log("合駒による王手回避ができませんでした");
            return null;
            }

        /// <summary>
        /// 成りゴマを金に置き換える
        /// </summary>
        /// <param name="kifu"></param>
        private void convertNariToKin(Garberex.Data.Battle.Kifu kifu)
            {

            // Each promoted piece of a listed type is swapped with an enemy hand KIN: the piece
            // becomes KIN and the hand KIN takes the unpromoted type from KomaNariReverseDic, or
            // the original type if there is no entry. For example, TOKIN on the board with KIN in
            // hand becomes KIN on the board and KomaNariReverseDic[TOKIN] in hand. The loop stops
            // at the first piece with no KIN available.
            foreach (var komaInfo in kifu.komas)
                {
                if (candidateToConvertToKin.Contains(komaInfo.koma_type))
                    {
                    var kinInfo = seekFromEnemyMothigomas(kifu, Garberex.Const.KomaType.KIN);
                    if (kinInfo == null)
                        {
                        NotEditor.Debug.LogWarning("敵の持ち駒に置き換え用となる金がありませんでした");
                        break;
                        }
                    NotEditor.Debug.Log(string.Format("成りゴマを金に置き換えます: {0} -> {1}", komaInfo.koma_type, kinInfo.koma_type));
                    var orgType = komaInfo.koma_type;
                    komaInfo.koma_type = kinInfo.koma_type;
                    if (Garberex.Const.ConstKoma.KomaNariReverseDic.ContainsKey(orgType))
                        {
                        kinInfo.koma_type = Garberex.Const.ConstKoma.KomaNariReverseDic[orgType];
                        }
                    else
                        {
                        kinInfo.koma_type = orgType;
                        }
                    }
                }
            }

        /// <summary>
        /// 敵の持ち駒から対象のコマを探す
        /// </summary>
        /// <param name="kifu"></param>
        /// <returns></returns>
        private Garberex.Data.Battle.KomaInfo seekFromEnemyMothigomas(Garberex.Data.Battle.Kifu kifu, Garberex.Const.KomaType komaType)
            {
            Garberex.Data.Battle.KomaInfo targetKomaInfo = null;
            // Returns the first enemy hand KomaInfo of the given type, or null. After
            // convertNariToKin swaps a KIN, that entry no longer matches KIN unless the reverse
            // lookup gave KIN, so the next call finds another one.
            foreach (var komaInfo in kifu.komas)
                {
                if (targetKomaInfo == null && komaInfo.sente == false && komaInfo.mochigoma == true && komaInfo.koma_type == komaType)
                    {
                    targetKomaInfo = komaInfo;
                    break;
                    }
                }
            return targetKomaInfo;
            }

        /// <summary>
        /// 王手選択肢を算出する
        /// 王手のトリガーとなった動作の動作先が王手選択肢に含まれる
        /// </summary>
        /// <param name="kifu">Kifu.</param>
        /// <param name="answer">Answer.</param>
        private void calcOuteChoices(Garberex.Data.Battle.Kifu kifu, Garberex.Data.Battle.Answer answer)
            {
            // The list starts with the answer's square. Every other square the answering koma can
            // reach from its current position that also gives oute is appended once, so 2 extra
            // oute squares give a length of 3. Promotion is not tried here.
            List<Garberex.Data.Battle.GridPosition> posList = new List<GridPosition>();
            posList.Add(answer.position);
            Koma koma = virtualBoard.komaList[answer.koma_id];
            List<Garberex.Data.Battle.GridPosition> movablePosList = koma.storeMovableGridPosList(true);
            foreach (var movablePos in movablePosList)
                {
                virtualBoard.dropKoma(koma, movablePos);
                if (calcIfOute())
                    {
                    var historyArray = virtualBoard.undo();
                    if (historyArray[0].destPosition != answer.position)
                        {
                        posList.Add(historyArray[0].destPosition);
                        }
                    }
                else
                    {
                    virtualBoard.undo();
                    }
                }
            answer.choicePositions = posList.ToArray();
            }

        /// <summary>
        /// Scans kifu.komas from last to first, skipping OU and enemy hand pieces, and tentatively
        /// moves each piece into the enemy's hand. It keeps the change when a mate still exists
        /// (and, if orgHistoryArray is given, it is the only mate with the same histories). It then
        /// restarts the whole scan recursively, without orgHistoryArray, until no single piece can
        /// be removed. calcAnswer refreshes the board, so the edited KomaInfo is seen by the
        /// search.
        /// </summary>
        private bool calcUnnecessaryKoma(Garberex.Data.Battle.Kifu kifu, HistoryManager.History[] orgHistoryArray = null)
            {
            var komaArray = kifu.komas;
            for (int i = komaArray.Length - 1; i >= 0; i--)
                {
                var komaInfo = komaArray[i];
                if (komaInfo.koma_type == Garberex.Const.KomaType.OU || (komaInfo.sente == false && komaInfo.mochigoma))
                    {
                    continue;
                    }
                var target = komaArray[i];
                // A full copy of the piece is taken first so every rejection path can restore the
                // piece exactly with target.copy.
                Garberex.Data.Battle.KomaInfo orgInfo = new KomaInfo();
                orgInfo.copy(target);
                target.sente = false;
                target.mochigoma = true;
                List<HistoryManager.History[]> answerHistoryArrayList = calcAnswer();
                if (answerHistoryArrayList.Count == 0)
                    {
                    target.copy(orgInfo);
                    }
                else
                    {
                    if (orgHistoryArray != null)
                        {
                        if (answerHistoryArrayList.Count > 1)
                            {
                            NotEditor.Debug.Log("答えの指定があるが、コマを減らした答えが2つ以上になってしまった");
                            target.copy(orgInfo);
                            continue;
                            }

                        var answerHistoryArray = answerHistoryArrayList[0];
                        if (answerHistoryArray.Length != orgHistoryArray.Length)
                            {
                            NotEditor.Debug.Log("答えの指定があるが、コマを減らした答えと手順数が一致しない。（成るか成らないかが変った可能性）");
                            target.copy(orgInfo);
                            continue;
                            }
                        bool check = true;
                        for (int j = 0, max = answerHistoryArray.Length; j < max; j++)
                            {
                            if (answerHistoryArray[j] == orgHistoryArray[j])
                                {
                                continue;
                                }
                            check = false;
                            break;
                            }
                        if (!check)
                            {
                            NotEditor.Debug.Log("答えの指定があるが、コマを減らした結果、異なる答えになってしまった");
                            target.copy(orgInfo);
                            continue;
                            }
                        }

                    // 再帰的に除外処理を実施
                    return calcUnnecessaryKoma(kifu);
                    }
                }
            return false;
            }

        /// <summary>
        /// Same removal loop as calcUnnecessaryKoma, using calcAllAnswerSteps(false), which leaves
        /// workingKifu unchanged. After a removal the board is refreshed and the scan restarts with
        /// orgAnswerSteps kept, so every later removal must also keep the original sequence. The
        /// step comparison indexes answerSteps by the length of orgAnswerSteps, so both are
        /// expected to have the same number of steps.
        /// </summary>
        private void calcUnnecessaryKomaHard(Garberex.Data.Battle.Kifu kifu, List<HistoryManager.History[]> orgAnswerSteps = null)
            {
            var komaArray = kifu.komas;
            bool isRemoved = false;
            for (int i = komaArray.Length - 1; i >= 0; i--)
                {
                var komaInfo = komaArray[i];
                if (komaInfo.koma_type == Garberex.Const.KomaType.OU || (komaInfo.sente == false && komaInfo.mochigoma))
                    {
                    continue;
                    }
                var target = komaArray[i];
                Garberex.Data.Battle.KomaInfo orgInfo = new KomaInfo();
                orgInfo.copy(target);
                target.sente = false;
                target.mochigoma = true;
                List<List<HistoryManager.History[]>> answerStepList = calcAllAnswerSteps(false);
                if (answerStepList == null || answerStepList.Count == 0)
                    {
                    target.copy(orgInfo);
                    }
                else
                    {
                    NotEditor.Debug.Log("コマを除いても正解があった: " + komaInfo.koma_type);
                    if (orgAnswerSteps != null)
                        {
                        if (answerStepList.Count > 1)
                            {
                            NotEditor.Debug.Log("答えの指定があるが、コマを減らした答えが2つ以上になってしまった");
                            target.copy(orgInfo);
                            continue;
                            }

                        var answerSteps = answerStepList[0];
                        bool check = true;
                        for (int j = 0, max = orgAnswerSteps.Count; j < max; j++)
                            {
                            var answerStep = answerSteps[j];
                            var orgAnswerStep = orgAnswerSteps[j];
                            if (answerStep.Length != orgAnswerStep.Length)
                                {
                                NotEditor.Debug.Log("答えの指定があるが、コマを減らした答えと手順数が一致しない。（成るか成らないかが変った可能性）");
                                check = false;
                                break;
                                }
                            for (int k = 0, kMax = answerStep.Length; k < kMax; k++)
                                {
                                if (answerStep[k] == orgAnswerStep[k])
                                    {
                                    continue;
                                    }
                                NotEditor.Debug.Log("答えの指定があるが、コマを減らした結果、異なる答えになってしまった");
                                check = false;
                                break;
                                }
                            if (!check)
                                {
                                break;
                                }
                            }
                        if (!check)
                            {
                            target.copy(orgInfo);
                            continue;
                            }

                        // その時点での答えのチェックを満たしたのでこの操作は完了
                        }

                    // 再帰的に除外処理を実施
                    isRemoved = true;
                    break;
                    }
                }
            if (isRemoved == true)
                {
                virtualBoard.refresh();
                calcUnnecessaryKomaHard(kifu, orgAnswerSteps);
                }
            }

        /// <summary>
        /// Moves to the enemy's hand every sente board piece whose reachable squares, computed with
        /// true as the third argument, include OU. After each move the board is refreshed and the
        /// scan restarts recursively, so pieces are rechecked against the changed board.
        /// </summary>
        private void calcRemovingOuteKoma()
            {
            List<Garberex.Data.Battle.GridPosition> movableGridPosList = new List<Data.Battle.GridPosition>(16) { };
            foreach (var koma in virtualBoard.komaList.Values)
                {
                if (!koma.info.sente || koma.info.mochigoma)
                    {
                    continue;
                    }
                movableGridPosList = virtualBoard.calcMovableGridPosList(koma, movableGridPosList, true);
                bool check = false;
                foreach (var pos in movableGridPosList)
                    {
                    if (pos == virtualBoard.ou.info.position)
                        {
                        check = true;
                        break;
                        }
                    }

                if (check)
                    {
                    convertToEnemyMochigoma(koma);
                    virtualBoard.refresh();
                    this.calcRemovingOuteKoma();
                    }
                }


            }

        /// <summary>
        /// True when any sente board piece can reach OU's square. It passes false as the third
        /// argument to calcMovableGridPosList, unlike calcRemovingOuteKoma and
        /// collectAllOuteKomaList, which pass true. The list is reused as the recycle buffer for
        /// each koma.
        /// </summary>
        public bool calcIfOute()
            {
            List<Garberex.Data.Battle.GridPosition> movableGridPosList = new List<Data.Battle.GridPosition>(16) { };
            foreach (var koma in virtualBoard.komaList.Values)
                {
                if (!koma.info.sente || koma.info.mochigoma)
                    {
                    continue;
                    }
                movableGridPosList = virtualBoard.calcMovableGridPosList(koma, movableGridPosList, false);
                foreach (var pos in movableGridPosList)
                    {
                    if (pos == virtualBoard.ou.info.position)
                        {
                        return true;
                        }
                    }
                }
            return false;
            }

        /// <summary>
        /// Collects the sente board pieces that reach OU, using the same test as
        /// calcRemovingOuteKoma but without changing anything.
        /// </summary>
        public List<Koma> collectAllOuteKomaList()
            {
            List<Koma> outeKomaList = new List<Koma>(2) { };
            List<Garberex.Data.Battle.GridPosition> movableGridPosList = new List<Data.Battle.GridPosition>(16) { };
            foreach (var koma in virtualBoard.komaList.Values)
                {
                if (!koma.info.sente || koma.info.mochigoma)
                    {
                    continue;
                    }
                movableGridPosList = virtualBoard.calcMovableGridPosList(koma, movableGridPosList, true);
                foreach (var pos in movableGridPosList)
                    {
                    if (pos == virtualBoard.ou.info.position)
                        {
                        outeKomaList.Add(koma);
                        }
                    }
                }
            return outeKomaList;
            }

        /// <summary>
        /// Checks the four diagonal neighbours of OU. A neighbour inside virtualRect but outside
        /// viewRect rejects the position; one outside virtualRect is ignored. For example, with OU
        /// at (x, y), the squares (x-1, y-1), (x+1, y-1), (x-1, y+1) and (x+1, y+1) are tested.
        /// </summary>
        public bool calcIfOuKeepsInViewRect()
            {
            KomaInfo ouInfo = virtualBoard.ou.info;
            var diagonalPosArray = new Garberex.Data.Battle.GridPosition[]
            {
                new Garberex.Data.Battle.GridPosition(ouInfo.position.x - 1, ouInfo.position.y - 1),
                new Garberex.Data.Battle.GridPosition(ouInfo.position.x + 1, ouInfo.position.y - 1),
                new Garberex.Data.Battle.GridPosition(ouInfo.position.x - 1, ouInfo.position.y + 1),
                new Garberex.Data.Battle.GridPosition(ouInfo.position.x + 1, ouInfo.position.y + 1)
            };

            foreach (var pos in diagonalPosArray)
                {
                if (virtualBoard.virtualRect.contains(pos) && !virtualBoard.viewRect.contains(pos))
                    {
                    return false;
                    }
                }
            return true;
            }

        /// <summary>
        /// Tries enemy pieces, including OU and hand pieces, and returns the undone history of the
        /// first move that leaves calcIfOute false, or null if none does. The board is restored in
        /// both cases.
        /// </summary>
        public List<HistoryManager.History> calcEscapeFromOute()
            {
            List<Garberex.Const.KomaType> checkedKomaList = new List<Garberex.Const.KomaType>(8) { };
            foreach (var koma in virtualBoard.komaList.Values)
                {
                if (koma.info.sente)
                    {
                    continue;
                    }
                // Each hand piece type is tried once, since identical hand pieces give the same
                // drops. Pieces on the board are all tried, and only hand piece types are added to
                // the list.
                if (koma.info.mochigoma && checkedKomaList.Contains(koma.info.koma_type))
                    {
                    continue;
                    }
                if (koma.info.mochigoma)
                    {
                    checkedKomaList.Add(koma.info.koma_type);
                    }
                List<Garberex.Data.Battle.GridPosition> movableGridPosList = koma.storeMovableGridPosList(true);
                foreach (var pos in movableGridPosList)
                    {
                    virtualBoard.dropKoma(koma, pos);
                    if (!calcIfOute())
                        {
                        return virtualBoard.undo();
                        }
                    virtualBoard.undo();
                    }
                }
            return null;
            }

        /// <summary>
        /// Returns every enemy move that ends the current oute, as undone histories, with the board
        /// restored. recycleObject, when given, is cleared and reused as the result. Hand drops are
        /// tried only when an oute piece has a listed type. Once any hand piece yields an escape,
        /// later hand pieces are skipped, but all squares of the piece that yielded it are kept.
        /// </summary>
        public List<List<HistoryManager.History>> calcAllEscapeFromOute(List<List<HistoryManager.History>> recycleObject = null)
            {
            List<List<HistoryManager.History>> listForHistoryList;
            if (recycleObject == null)
                {
                listForHistoryList = new List<List<HistoryManager.History>>(8) { };
                }
            else
                {
                listForHistoryList = recycleObject;
                listForHistoryList.Clear();
                }

            bool isEnemyKomaMochigoma;
            bool isEnemyKomaMochigomaProjectile = false;
            bool isProjectileObstacle = false;

            var outeKomaList = collectAllOuteKomaList();
            var outeKomaProjectileArray = outeKomaList.Where(koma => projectileKomaTypeArray.Contains(koma.info.koma_type));
            if (outeKomaProjectileArray.Count() > 0)
                {
                isProjectileObstacle = true;
                }
            foreach (var koma in virtualBoard.komaList.Values)
                {
                if (koma.info.sente)
                    {
                    continue;
                    }
                if (koma.info.mochigoma)
                    {
                    isEnemyKomaMochigoma = true;
                    }
                else
                    {
                    isEnemyKomaMochigoma = false;
                    }
                if ((koma.info.mochigoma && isEnemyKomaMochigomaProjectile) || (koma.info.mochigoma && !isProjectileObstacle))
                    {
                    continue;
                    }
                // Board pieces and hand pieces both use storeMovableGridPosList(false) here, while
                // the player-side searches pass true.
                List<Garberex.Data.Battle.GridPosition> movableGridPosList = koma.storeMovableGridPosList(false);
                foreach (var pos in movableGridPosList)
                    {
                    virtualBoard.dropKoma(koma, pos);
                    if (!calcIfOute())
                        {
                        listForHistoryList.Add(virtualBoard.undo());
                        if (isEnemyKomaMochigoma)
                            {
                            isEnemyKomaMochigomaProjectile = true;
                            }
                        }
                    else
                        {
                        virtualBoard.undo();
                        }
                    }
                }
            return listForHistoryList;
            }

        /// <summary>
        /// Lists every sente move, from the board or from hand, that gives oute. For each target
        /// square, the promoted version is tried first when canNari holds after the move, then the
        /// plain move, and each one that gives oute is stored as its own history array.
        /// </summary>
        private List<HistoryManager.History[]> calcOuteHistory()
            {
            List<HistoryManager.History[]> answerList = new List<HistoryManager.History[]>();
            foreach (var koma in virtualBoard.komaList.Values)
                {
                if (!koma.info.sente)
                    {
                    continue;
                    }
                List<Garberex.Data.Battle.GridPosition> movableGridPosList = koma.storeMovableGridPosList(true);
                foreach (var pos in movableGridPosList)
                    {
                    virtualBoard.dropKoma(koma, pos);
                    // canNari is read after dropKoma, so it reflects the piece at its new square.
                    // The else branch undoes the plain move so the plain version can be replayed
                    // below.
                    if (koma.info.canNari)
                        {
                        virtualBoard.nariKoma(koma);
                        if (this.calcIfOute())
                            {
                            HistoryManager.History[] historyArray = virtualBoard.undo().ToArray();
                            answerList.Add(historyArray);
                            }
                        else
                            {
                            virtualBoard.undo();
                            }
                        }
                    else
                        {
                        virtualBoard.undo();
                        }
                    virtualBoard.dropKoma(koma, pos);
                    if (this.calcIfOute())
                        {
                        HistoryManager.History[] historyArray = virtualBoard.undo().ToArray();
                        answerList.Add(historyArray);
                        }
                    else
                        {
                        virtualBoard.undo();
                        }
                    }
                }
            return answerList;
            }

        /// <summary>
        /// 詰みのある答えを算出
        /// </summary>
        /// <param name="isNullIfAigoma">合駒利き（厳密モード）の場合、答え候補に逃れる手順が含まれている場合は、答え候補のリストをnullにする.</param>
        /// <returns>答え一覧</returns>
        public List<HistoryManager.History[]> calcAnswer(bool isNullIfAigoma = false)
            {
            // Lists every sente move, promoted or plain, after which no enemy move ends the oute,
            // skipping mates that use a square outside viewRect. If one koma has both a mate and
            // an oute the enemy escapes with a DROP, the whole result becomes null when
            // isNullIfAigoma is set, otherwise an empty list.
            virtualBoard.refresh();
            List<HistoryManager.History[]> answers = new List<HistoryManager.History[]>();
            foreach (var koma in virtualBoard.komaList.Values)
                {
                if (!koma.info.sente)
                    {
                    continue;
                    }
                bool checkEscape = false;
                List<HistoryManager.History[]> answerElementsList = new List<HistoryManager.History[]>();
                List<Garberex.Data.Battle.GridPosition> movableGridPosList = koma.storeMovableGridPosList(true);
                foreach (var pos in movableGridPosList)
                    {
                    virtualBoard.dropKoma(koma, pos);
                    if (koma.info.canNari)
                        {
                        virtualBoard.nariKoma(koma);
                        checkEscape |= calcAnswerSub(answerElementsList);
                        }
                    else
                        {
                        virtualBoard.undo();
                        }
                    virtualBoard.dropKoma(koma, pos);
                    checkEscape |= calcAnswerSub(answerElementsList);
                    }
                if (checkEscape && answerElementsList.Count > 0)
                    {
                    NotEditor.Debug.Log("同じ駒で詰め成功と合駒による王手回避が存在するためスキップします。合駒利かずに対応する場合は要検討");
                    if (isNullIfAigoma)
                        {
                        return null;
                        }
                    return new List<HistoryManager.History[]>();
                    }
                answers.AddRange(answerElementsList);
                }
            return answers;
            }

        /// <summary>
        /// Expects one move already applied and always undoes it. It records the move as an answer
        /// when oute holds, calcEscapeFromOute finds no escape and every destination is inside
        /// viewRect. It returns true only when the first escape found is a DROP, which calcAnswer
        /// uses for its aigoma check.
        /// </summary>
        private bool calcAnswerSub(List<HistoryManager.History[]> answerHistoryArrayList)
            {
            bool isMoving = false;
            if (calcIfOute())
                {
                var escapeHistoryArray = this.calcEscapeFromOute();
                if (escapeHistoryArray == null || escapeHistoryArray.Count == 0)
                    {
                    var historyList = virtualBoard.undo();
                    if (calcIfOutOfViewHistory(historyList))
                        {
                        }
                    else
                        {
                        answerHistoryArrayList.Add(historyList.ToArray());
                        }
                    }
                else
                    {
                    if (escapeHistoryArray[0].actionType == HistoryManager.ActionType.DROP)
                        {
                        isMoving = true;
                        }
                    virtualBoard.undo();
                    }
                }
            else
                {
                virtualBoard.undo();
                }
            return isMoving;
            }

        /// <summary>
        /// Turns the piece into an enemy hand piece. A piece that is already the enemy's logs a
        /// warning; one already in the enemy's hand logs an error and is left unchanged.
        /// </summary>
        private void convertToEnemyMochigoma(Koma koma)
            {
            if (!koma.info.sente)
                {
                NotEditor.Debug.LogWarning("すでに敵の敵のコマを敵の持ち駒にします: " + koma);
                if (koma.info.mochigoma)
                    {
                    NotEditor.Debug.LogError("すでに敵の持ち駒となっている駒です: " + koma);
                    return;
                    }
                }
            koma.info.sente = false;
            koma.info.mochigoma = true;
            }


        /// <summary>
        /// True when any MOVE or DROP in the history ends outside viewRect; other action types are
        /// ignored.
        /// </summary>
        private bool calcIfOutOfViewHistory(List<HistoryManager.History> historyList)
            {
            foreach (var history in historyList)
                {
                if (history.actionType == HistoryManager.ActionType.MOVE || history.actionType == HistoryManager.ActionType.DROP)
                    {
                    if (!virtualBoard.viewRect.contains(history.destPosition))
                        {
                        return true;
                        }
                    }
                }
            return false;
            }


        public void onAnswerTestButtonClickHandler()
            {
            // The coroutine only starts here, so the buttons switch to the finished state before
            // the replay has run.
            switch (filter.numOfTurns)
                {
                case 1:
                    StartCoroutine(doAnswer1());
                    break;
                case 2:
                    StartCoroutine(doAnswer2());
                    break;
                default:
                    NotEditor.Debug.LogError("未対応のプレイヤーターン数です: " + filter.numOfTurns);
                    break;
                }
            testNextButtonObj.SetActive(true);
            testAnswerButton.SetActive(false);
            testRetryButton.SetActive(true);
            }
        /// <summary>
        /// Recomputes answers from the current board rather than reading kifu.answers, and replays
        /// the first one.
        /// </summary>
        private IEnumerator doAnswer1()
            {
            List<HistoryManager.History[]> answerList = calcAnswer();
            if (answerList.Count == 0)
                {
                NotEditor.Debug.Log("正解無し");
                yield break;
                }
            else
                {
                NotEditor.Debug.Log("正解有り。正解数: " + answerList.Count);
                }
            HistoryManager.History[] historyArray = answerList[0];
            foreach (var history in historyArray)
                {
                virtualBoard.redoHistory(history);
                }
            yield return null;
            }

        /// <summary>
        /// Replays the first answer sequence, pausing one second after each player move and after
        /// each reply. The enemy replies are recomputed each time: none means the puzzle is solved,
        /// several stop with an error log, and exactly one is played before the next player step.
        /// </summary>
        private IEnumerator doAnswer2()
            {
            List<List<HistoryManager.History[]>> allAnswerSteps = calcAllAnswerSteps();
            if (allAnswerSteps == null || allAnswerSteps.Count == 0)
                {
                NotEditor.Debug.Log("正解無し");
                yield break;
                }
            else
                {
                NotEditor.Debug.Log("正解有り。正解数: " + allAnswerSteps.Count);
                }
            yield return null;
            List<HistoryManager.History[]> answerSteps = allAnswerSteps[0];
            foreach (var answerStep in answerSteps)
                {
                foreach (var history in answerStep)
                    {
                    virtualBoard.redoHistory(history);
                    }
                yield return new WaitForSeconds(1);
                List<List<HistoryManager.History>> listForHistoryList = calcAllEscapeFromOute();
                if (listForHistoryList.Count == 0)
                    {
                    NotEditor.Debug.Log("応手が無い。詰みました。");
                    break;
                    }
                else if (listForHistoryList.Count > 1)
                    {
                    NotEditor.Debug.LogError("応手が2つ以上ある。バグです");
                    break;
                    }
                foreach (var history in listForHistoryList[0])
                    {
                    virtualBoard.redoHistory(history);
                    }
                yield return new WaitForSeconds(1);
                }
            }

        public void onClickTsumeMode()
            {
            // The dialog closes only after it responds, and its numOfTsumeTurns is then used to
            // regenerate.
            Garberex.Utility.SingletonMonoBehaviour<Garberex.Battle.UI.BattleUIManager>.Instance.pushDialog(kifuGeneratorModeDialog, false);
            StartCoroutine(kifuGeneratorModeDialog.waitForResponseCR(delegate
            {
                StartCoroutine(changeTsumeMode(kifuGeneratorModeDialog.numOfTsumeTurns));
                Garberex.Utility.SingletonMonoBehaviour<Garberex.Battle.UI.BattleUIManager>.Instance.popDialog(false);
            }));
            }

        /// <summary>
        /// Waits 0.3 seconds before regenerating, then sets numOfTurns so makeKifu picks the
        /// matching pipeline.
        /// </summary>
        private IEnumerator changeTsumeMode(int num)
            {
            yield return new WaitForSeconds(0.3f);
            filter.numOfTurns = num;
            StartCoroutine(makeKifu());
            }

        }
    }
