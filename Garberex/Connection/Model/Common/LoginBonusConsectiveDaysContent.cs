/*
 * One entry of a consecutive-day login bonus, with its message, items and asset id.
 */
namespace Garberex.Connection.Model.Common
{
    public class LoginBonusConsectiveDaysContent
    {
        public int days;
        public string message;
        public Item[] items;
        public string asset_id;
    }
}
