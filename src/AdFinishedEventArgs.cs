/*
 * Event data describing how an ad playback ended and how long it was watched.
 */
using System;

public class AdFinishedEventArgs : EventArgs
{
    public bool WasCallToActionClicked { get; set; }

    public bool IsCompletedView { get; set; }

    public double TimeWatched { get; set; }
}
