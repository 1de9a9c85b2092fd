/*
 * User settings stored as two int codes: koma style and battle operation.
 */
namespace Garberex.Connection.Model.Common
{
    public class UserSetting
    {
        public int          koma_style;
        public int          battle_operation;
    }
}
