/// <summary>
/// Contract for singleton managers that receive messages sent by MetaManager.
/// </summary>
public interface ISingletonManager
{
    void OnReceive(MetaManager.ManagerMessage message);
}
