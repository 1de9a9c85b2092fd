/*
 * Holds the evolved mitama and the updated user after an evolution.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class MitamaEvolutionExec
    {
        public UserMitama user_mitama;
        public User       user;
    }
}
