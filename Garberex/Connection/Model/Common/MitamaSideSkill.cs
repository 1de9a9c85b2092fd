/*
 * A mitama side skill: an id with a display name and a description.
 */
namespace Garberex.Connection.Model.Common
{
    /// <summary>
    /// 御霊のサイドスキル
    /// </summary>
    public class MitamaSideSkill
    {
        public int id;
        public string name;
        public string description;
    }
}
