/*
 * Zooms and pans within a viewer's image, with no camera movement, by setting the viewer's
 * DigitalZoomArea to a square inside the 0–1 image. DigitalPtzCommand maps a direction or zoom
 * command to a unit move in _move and starts a timer. Each tick, Step grows or shrinks _zoom and
 * shifts the centre, then Apply clamps the centre and writes the area. Stop halts the timer, and
 * ResetDigitalPTZ also restores the whole image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using VideoOS.Platform.Client;

namespace Integration.Common
{
    /// <summary>
    /// Digital pan, tilt and zoom of the image of a viewer: a move or zoom started by a command goes on until it
    /// is stopped, and the viewer shows the part of the image that it reaches.
    /// </summary>
    public class DigitalPtzController
    {
        private const int STEP_MS = 100;
        private const double MAX_ZOOM = 8;

        /// <summary>
        /// Sign of each axis per command: Pan -1 is left, Tilt -1 is up, Zoom 1 is in.
        /// </summary>
        private static readonly Dictionary<PtzCommand, (int Pan, int Tilt, int Zoom)> Moves = new Dictionary<PtzCommand, (int, int, int)>
        {
            { PtzCommand.UpLeft, (-1, -1, 0) }, { PtzCommand.Up, (0, -1, 0) }, { PtzCommand.UpRight, (1, -1, 0) },
            { PtzCommand.Left, (-1, 0, 0) }, { PtzCommand.Right, (1, 0, 0) },
            { PtzCommand.DownLeft, (-1, 1, 0) }, { PtzCommand.Down, (0, 1, 0) }, { PtzCommand.DownRight, (1, 1, 0) },
            { PtzCommand.ZoomUp, (0, 0, 1) }, { PtzCommand.ZoomDown, (0, 0, -1) },
        };

        private readonly ImageViewerControl _viewer;
        private readonly Timer _timer;
        private (int Pan, int Tilt, int Zoom) _move;
        /// <summary>
        /// Zoom 1 and centre (0.5, 0.5) show the whole image.
        /// </summary>
        private double _zoom = 1, _centerX = 0.5, _centerY = 0.5;

        public DigitalPtzController(ImageViewerControl viewer)
        {
            _viewer = viewer;
            _timer = new Timer(_ => Step(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public bool IsSupportedCommand(PtzCommand command)
        {
            // Only these commands have an effect; any other command given to DigitalPtzCommand
            // just stops the move.
            return Moves.ContainsKey(command) || command == PtzCommand.Home || command == PtzCommand.Stop;
        }

        /// <summary>
        /// Starts (argument 1) or stops (argument 0) a digital move or zoom; Home shows the whole image again.
        /// </summary>
        public void DigitalPtzCommand(PtzCommand command, int argument)
        {
            if (command == PtzCommand.Home)
            {
                ResetDigitalPTZ();
                return;
            }

            // Stop itself is not in Moves, so it lands here whatever its argument.
            if (argument == 0 || !Moves.TryGetValue(command, out var move))
            {
                Stop();
                return;
            }

            _move = move;
            // Runs the first step at once, then every 100 ms; a new command replaces _move without
            // stopping the timer.
            _timer.Change(0, STEP_MS);
        }

        public void ResetDigitalPTZ()
        {
            Stop();
            _zoom = 1;
            _centerX = _centerY = 0.5;
            Apply();
        }

        public void Stop()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void Step()
        {
            // Each step multiplies zoom by 1.05 in or 0.95 out, bounded to 1–8, so reaching 8 from
            // 1 takes about 43 steps (about 4.3 s).
            _zoom = Math.Max(1, Math.Min(MAX_ZOOM, _zoom * (1 + 0.05 * _move.Zoom)));
            // The pan step is divided by zoom, so it covers a fixed share of what is visible: at
            // zoom 2 the centre moves 0.01 per step.
            _centerX += 0.02 * _move.Pan / _zoom;
            _centerY += 0.02 * _move.Tilt / _zoom;
            Apply();
        }

        private void Apply()
        {
            var size = 1 / _zoom;
            // Keeps the square inside the image; at zoom 1 the centre is pinned to 0.5, so panning
            // has no effect until zoomed in.
            _centerX = Math.Max(size / 2, Math.Min(1 - size / 2, _centerX));
            _centerY = Math.Max(size / 2, Math.Min(1 - size / 2, _centerY));
            _viewer.DigitalZoomArea = new RectangleF((float)(_centerX - size / 2), (float)(_centerY - size / 2), (float)size, (float)size);
        }
    }
}
