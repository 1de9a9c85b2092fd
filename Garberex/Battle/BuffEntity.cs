/*
 * Holds one buff's data: its type, two values, expiry settings and a reference to the unit that
 * caused it. The source is stored as a team flag plus a position number and turned back into a
 * unit through the player or enemy team singleton.
 */
using Garberex.Battle;

namespace Garberex.Battle {
    /// <summary>
    /// みたまにかかるバフ行動データ。
    /// みたまが使った技によって生成され、受けみたまに入力される。
    /// みたまバフのデータの定義を表します。
    /// </summary>
    public class BuffEntity {
        /// <summary>
        /// データの発生元のみたまがプレイヤーかどうか？
        /// </summary>
        public bool isPlayerMitamaSource;
        /// <summary>
        /// データの発生元のみたいの相対座標。
        /// </summary>
        public int sourceMitamaPosNo;
        /// <summary>
        /// バフの種類
        /// </summary>
        public BuffType type;
        /// <summary>
        /// バフの数値
        /// </summary>
        public float value1;

        /// <summary>
        /// バフの効力の持続値
        /// </summary>
        public BuffExpiringType expiringType;
        /// <summary>
        /// 効力の持続値
        /// </summary>
        public int expiringValue;

        public float value2;

        /// <summary>
        /// バフデータ発生源のバトルみたまユニットを取得する。
        /// </summary>
        /// <returns></returns>
        public BattleMitamaUnit getSourceMitamaUnit() {

            // Returns null when the matching team singleton does not exist;
            // BaseBuffIconsCtrl.enableIcon uses the result without a null check.
            MitamaTeamManager mitamaTeam = null;
            if (this.isPlayerMitamaSource) {
                if (PlayerTeamManager.Instance != null) {
                    mitamaTeam = PlayerTeamManager.Instance;
                }
            } else {
                if (EnemyTeamManager.Instance != null) {
                    mitamaTeam = EnemyTeamManager.Instance;
                }
            }

            // 見つからなかった
            if (mitamaTeam == null)
                return null;

            // A position number of -1 set by setSourceMitamaUnit(null) is passed through
            // unchanged, and getMitamaWithIndex decides the result.
            return mitamaTeam.getMitamaWithIndex(this.sourceMitamaPosNo);
        }

        /// <summary>
        /// バフデータ発生源のバトルみたまユニットを設定する。
        /// インスペクタからセットはできないのでコードからセットしてください。
        /// </summary>
        /// <returns></returns>
        public void setSourceMitamaUnit(BattleMitamaUnit value) {

            // A null source sets only the position to -1; isPlayerMitamaSource keeps its earlier
            // value.
            if (value == null) {
                this.sourceMitamaPosNo = -1;
                return;
            }

            this.isPlayerMitamaSource = value.isPlayer;
            this.sourceMitamaPosNo = value.posNum;
        }

        /// <summary>
        /// Prints every value field but leaves out the source team and position.
        /// </summary>
        public override string ToString() {

            return string.Format("[BuffEntity] type: {0}, value: {1}, expiringType: {2}, expiringValue: {3}, value2: {4}",
                this.type, this.value1, this.expiringType, this.expiringValue, this.value2);
        }

    }
}
