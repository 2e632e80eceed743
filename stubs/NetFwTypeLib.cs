// Declarations of the Windows Firewall COM types (NetFwTypeLib) that FirewallManager reads. There is
// no COM here, so nothing implements them.
using System.Collections;

namespace NetFwTypeLib
{
    public enum NET_FW_RULE_DIRECTION_
    {
        NET_FW_RULE_DIR_IN = 1,
        NET_FW_RULE_DIR_OUT = 2
    }

    public interface INetFwRule
    {
        string Name { get; }
        NET_FW_RULE_DIRECTION_ Direction { get; }
    }

    public interface INetFwPolicy2
    {
        IEnumerable Rules { get; }
    }
}
