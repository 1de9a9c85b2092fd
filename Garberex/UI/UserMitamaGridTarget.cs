/*
 * Base class for grid children; UserMitamaGrid's comparers read each child's data through
 * MitamaData.
 */
using UnityEngine;
using Garberex.Connection.Model.Common;

namespace Garberex.UI
{
    public abstract class UserMitamaGridTarget : MonoBehaviour
    {
        public abstract UserMitama MitamaData { get; }
    }
}
