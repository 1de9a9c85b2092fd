/*
 * Pairs each owned mitama with its evolution option: the target mitama, materials with owned
 * counts and sufficiency flags, coin cost, and max-proficiency and discovered flags.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    /// <summary>
    /// ユーザー御霊情報
    /// </summary>
    public class MitamaEvolutionList
    {
        public EvolutionList[] user_mitamas;
    }

    /// <summary>
    /// 進化リスト
    /// </summary>
    public class EvolutionList
    {
        public UserMitama user_mitama;
        public Evolution  evolution;

        /// <summary>
        /// 進化情報
        /// </summary>
        public sealed class Evolution
        {
            public UserMitama    mitama;
            public EvolMaterial[] materials;
            public int           coin;
            public bool          is_max_proficiency;
            public bool          is_discovered;
        }

        /// <summary>
        /// 進化素材
        /// </summary>
        public sealed class EvolMaterial
        {
            public Item item;
            /// <summary>
            /// enough arrives as its own flag; nothing here derives it by comparing have against a
            /// requirement.
            /// </summary>
            public int  have;
            public bool enough;
        }
    }
}
