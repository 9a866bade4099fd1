/*
 * Shared callback types; ChordScrollFull uses VoidCallback for its hooks.
 */
namespace CallbackDelegate
{
    public delegate void VoidCallback();

    public delegate void StepperCallback(int value);
}
