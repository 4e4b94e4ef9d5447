/*
 * Two enums. RandomInt64 is an alias sharing randomValue's value.
 */
namespace GingerCore
{
    public enum ParameterDirectionConfig { input, output, inputoutput };

    public enum IdentificatorType { none, internalAutoincreament, externalAutoincreament, randomValue, RandomInt64 = randomValue }
}
