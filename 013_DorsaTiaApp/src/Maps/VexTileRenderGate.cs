/*
 * Single-slot semaphore shared process-wide, letting one holder through at a time.
 */
using System.Threading;

namespace DorsaTia.App.Maps;

internal static class VexTileRenderGate
{
	public static readonly SemaphoreSlim Global = new SemaphoreSlim(1, 1);
}
