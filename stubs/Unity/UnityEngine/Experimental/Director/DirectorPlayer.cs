// Stand-in for UnityEngine.Experimental.Director.DirectorPlayer (engine stand-in; Unity 5.x base of Animator).
namespace UnityEngine.Experimental.Director
{
    public class DirectorPlayer : Behaviour
    {
        internal bool m_Stopped;
        public void Stop() { m_Stopped = true; }
    }
}
