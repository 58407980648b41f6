/*
 * Defines four role values, numbered implicitly from zero to three.
 */
namespace Primerochnaya
{
    /// <summary>
    /// An unassigned Role field defaults to Mage, its zero value.
    /// </summary>
    public enum Role { Mage, Tank, Damage, Archer }
}
