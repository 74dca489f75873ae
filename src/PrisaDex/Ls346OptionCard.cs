/*
 * Defines the option card kinds, each card kind tagged with a display description, and an
 * extension method that turns a kind plus a slot into a card object: a scanner card for the
 * quad-sensor kind, and a generic unsupported card that keeps the kind for the other three.
 */
using System.ComponentModel;
using FluentValidation;
using PrisaDex.Zenneria.OptionCards;
using PrisaDex.MLInfrastructure;

namespace PrisaDex
{
    /// <summary>
    /// This enumeration represents the kinds of option cards.
    /// </summary>
    public enum Ls346OptionCard
    {
        None = 0,
        [Description("3401 Quad-sensor")]
        Scanner = 1,
        [Description("3405 Cryogen Level")]
        LevelSense = 2,
        [Description("340A Motor Control")]
        MotorControl = 3,
        [Description("3402 Dual-thermocouple")]
        Thermocouple = 4
    }
}

namespace PrisaDex.Zenneria.Enums
{
    /// <summary>
    /// This static class contains extension methods that perform work on the <see cref="Ls346OptionCard"/> enumeration.
    /// </summary>
    public static class Ls346OptionCardExtensions
    {
        public static OptionCards.Ls346OptionCardBase InitializeOptionCardClass(this Ls346OptionCard optionCard, Ls346Slot slot)
        {
            switch (optionCard)
            {
                case Ls346OptionCard.None:
                    // An empty slot yields null rather than a card object, so callers need a null
                    // check.
                    return null;
                case Ls346OptionCard.Scanner:
                    return new Ls346ScannerOptionCard(slot);
                case Ls346OptionCard.LevelSense:
                case Ls346OptionCard.MotorControl:
                case Ls346OptionCard.Thermocouple:
                    return new Ls346UnsupportedOptionCard(optionCard, slot);
                default:
                    // Reached only by integers cast to the enum outside its five declared values,
                    // for example (Ls346OptionCard)7.
                    throw new InvalidEnumArgumentException($"Option card {optionCard.GetDescription()} is not yet supported");
            }
        }
    }
}
