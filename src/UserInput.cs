/*
 * Enumerates player control inputs, with None for no input.
 */
namespace GemChase
{
    public enum UserInput
    {
        Up,
        Down,
        Left,
        Right,
        Fire,
        Beam,
        None
    }
  
}
