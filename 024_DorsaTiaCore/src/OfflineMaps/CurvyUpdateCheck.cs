/*
 * Decides whether a remote offline map differs from the local copy: a positive remote size that
 * differs from the local size counts as newer first, and otherwise a remote modification time
 * later than the local write time does.
 */
using System;

namespace DorsaTia.Core.OfflineMaps;

public sealed record CurvyUpdateResult(CurvyUpdateState State, long? RemoteBytes);

public static class CurvyUpdateCheck
{
    public static CurvyUpdateState Decide(long? remoteBytes, DateTimeOffset? remoteLastModified,
                                          long localBytes, DateTime? localWriteUtc)
    {
        bool checkable = remoteBytes > 0 || remoteLastModified.HasValue;
        if (!checkable)
            return CurvyUpdateState.NotCheckable;

        if (remoteBytes > 0)
        {
            // Any size difference counts as newer, whether the remote file is smaller or larger.
            if (remoteBytes != localBytes)
                return CurvyUpdateState.NewerAvailable;
        }

        if (remoteLastModified.HasValue && localWriteUtc.HasValue
            && remoteLastModified.Value.UtcDateTime > DateTime.SpecifyKind(localWriteUtc.Value, DateTimeKind.Utc))
            return CurvyUpdateState.NewerAvailable;

        return CurvyUpdateState.UpToDate;
    }
}
