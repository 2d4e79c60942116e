global using goodType = Currency;
global using ResourceOrderValues = Currency;

/// <summary>
/// Currency ids as FlyingResources and the present crate use them: 0 money, 1 premium,
/// 2 experience, 3 visitors. goodType and ResourceOrderValues are other names for the same ids.
/// </summary>
public enum Currency
{
    Money = 0,
    Experience = 2
}
