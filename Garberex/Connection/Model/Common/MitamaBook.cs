/*
 * A collection-book entry that links a book number to a mitama, a status code and an acquisition
 * time string, plus the mitama before and after evolution.
 */
namespace Garberex.Connection.Model.Common
{
    public class MitamaBook
    {
        public int book_id;
        public Mitama mitama;
        public int status;
        public string acquired_at;

        public Evolution before_evolution;
        public Evolution after_evolution;

        /// <summary>
        /// 進化情報
        /// </summary>
        public class Evolution
        {
            /// <summary>
            /// Identifies the linked mitama both by mitama id and by its own book id.
            /// </summary>
            public int mitama_id;
            public int book_id;
            public string name;
        }
    }
}
