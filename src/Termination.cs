/*
 * Base for termination rules. The default IsTerminated returns false, so a subclass that does not
 * override it never stops a run.
 */
using Rhino.Geometry;
using Rhino.Collections;

namespace Talmeren
{
    public abstract class Termination
    {
        public Termination() { }

        public virtual bool IsTerminated(AgentSystem aSystem, Agent agent) { return false; }
    }
}
