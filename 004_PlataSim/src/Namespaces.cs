// The server's namespace that FSimulator.cs imports; nothing of it is used here.
namespace Trayserv
{
}
