namespace alsanor.spiritbubbles
{
    /// <summary>Marks a class meant to be bound in a context and injected.</summary>
    public interface IInjectable
    {
    }
}
