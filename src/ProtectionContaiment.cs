/// <summary>
/// Empty class with only a parameterless constructor and no other members.
/// </summary>
public class ProtectionContaiment{
	public ProtectionContaiment(){}
}
