/*
 * Player profile and resources. Magatama is split into paid and free stocks, which Magatama adds
 * together and consumeMagatama draws down.
 */
namespace Garberex.Connection.Model.Common
{
    public class User
    {
        public int       id;
        public string    name;
        public Achievement achievement;
        public string    last_logged_in;
        public int       energy;
        public int       max_energy;
        public int       recover_time;
        public int       coin;
        public int       paid_magatama;
        public int       free_magatama;
        public int       sex;
        public string    code;
        public int       max_mitama_box;
        public int       released_feature;
        public int       released_character;
        public int       max_during_expendition;

        public int Magatama {
            get {
                return this.paid_magatama + this.free_magatama;
            }
        }

        /// <summary>
        /// Spends free magatama first and takes any shortfall from paid. For example, free 30, paid
        /// 100 and value 50 leaves free 0 and paid 80. Only this local object changes.
        /// </summary>
        public void consumeMagatama(int value)
        {
            this.free_magatama -= value;

            if (this.free_magatama < 0) {
                this.paid_magatama += this.free_magatama;
                this.free_magatama = 0;
            }
        }
    }
}
