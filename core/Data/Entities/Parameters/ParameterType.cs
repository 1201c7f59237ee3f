/*
 * Kinds of vendor parameter, stored as their integer values.
 */
namespace MelraDex.Core.Data.Entities.Parameters
{
    public enum ParameterType
    {
        RapidRuleFile = 1
    }
}
