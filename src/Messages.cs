/*
 * Base network message type and a message carrying one boolean.
 */
namespace Messages
{
    public class BaseNetMessage { }

    public class SingleBoolNetMessage : BaseNetMessage
    {
        public bool value;
    }
}

public interface IChains { }
