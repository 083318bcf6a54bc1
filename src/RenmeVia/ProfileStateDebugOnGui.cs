/*
 * Adds nothing to DebugOnGui, so it behaves exactly as its base.
 */
namespace RenmeVia;

public class ProfileStateDebugOnGui : DebugOnGui
{
}
