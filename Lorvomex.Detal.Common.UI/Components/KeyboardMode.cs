/*
 * On-screen keyboard letter modes, numbered from 1: normal, shift and caps.
 */
namespace Lorvomex.Detal.Common.UI.Components;

public enum KeyboardMode
{
    Normal = 1,
    Shift = 2,
    Caps = 3
}
