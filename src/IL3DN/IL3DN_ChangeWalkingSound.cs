using UnityEngine;

namespace IL3DN
{
    /// <summary>
    /// Holds only clips to override footstep, jump and land sounds.
    /// </summary>
    public class IL3DN_ChangeWalkingSound : MonoBehaviour
    {
        public AudioClip[] footStepsOverride = null;
        public AudioClip jumpSound = null;
        public AudioClip landSound = null;
    }
}
