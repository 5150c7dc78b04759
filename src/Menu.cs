/*
 * An empty Bolt global event listener that adds no handlers of its own.
 */
using Bolt;

public class Menu : GlobalEventListener
{
}
