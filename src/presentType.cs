/// <summary>
/// Kinds of presents in the crate. The names must match the TYPE column of the starter package
/// config, which PaymentManager parses by name.
/// </summary>
public enum presentType
{
    Currency,
    Building,
    Fellie,
    Resource
}
