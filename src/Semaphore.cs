/*
 * Lists station status-light states: the first four all show as transparent, and only the last
 * four carry a visible color.
 */
namespace Omega
{
    public enum Semaphore
    {
        /// <summary>
        /// Unknown comes first, so it is the value zero, and an unset or default Semaphore reads as
        /// Unknown.
        /// </summary>
        Unknown,      // transparent - state not known
        NotConnected, // transparent - not connected
        WrongProject, // transparent - wrong project
        Transparent,  // transparent
        Gray,         // unready
        Green,        // ready
        Yellow,       // running or paused
        Red,          // error
    }
}
