/*
 * Renders calendar entries as white text on a blue 173-pixel JPEG for each secondary tile and
 * makes each image that tile's background. The font size (15 when none is saved) sets the line
 * height, and the line height sets how many lines one tile holds. Each image is saved in isolated
 * storage as tileN.jpg, numbered by the tile's place among the secondary tiles, and the tile
 * reaches it through an isostore: URI.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Shell;

namespace Calendr
{
    public partial class TileUpdater
    {
        private const int TileSize = 173;
        private const string TileFolder = "Shared/ShellContent/";

        /// <summary>
        /// Draws the entries, one a line at the saved font size, onto the pinned secondary tiles: each
        /// tile goes on where the one before stopped, and a tile past the end gets no lines.
        /// </summary>
        public static void UpdateTile(List<Entry> entries)
        {
            int fontSize;
            if (!IsolatedStorageSettings.ApplicationSettings.TryGetValue<int>("fontSize", out fontSize))
            {
                fontSize = 15;
            }

            var lines = entries.Select(e => new Line { First = e.Begin.ToString("ddd HH:mm"), Second = e.Text }).ToList();
            // Line height is a third more than the font size, in whole pixels: size 15 gives 20,
            // size 30 gives 40 and size 10 gives 13.
            int lineHeight = fontSize * 4 / 3;
            // Lines per tile, rounded down: 173/20 is 8 at size 15, 173/40 is 4 at size 30 and
            // 173/13 is 13 at size 10. A saved size of 0 makes lineHeight 0, and this division
            // then throws DivideByZeroException.
            int linesPerTile = TileSize / lineHeight;
            // The app's own tile has the NavigationUri "/" and is left out. The remaining tiles
            // keep their ActiveTiles order, and that order, not the tile's id, gives each file its
            // number.
            var tiles = ShellTile.ActiveTiles.Where(t => t.NavigationUri.ToString() != "/").ToList();

            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory(TileFolder);
                for (int i = 0; i < tiles.Count; i++)
                {
                    var canvas = new Canvas();
                    // At size 30, ten entries split as 0-3 on tile 1 and 4-7 on tile 2. At size
                    // 10, all ten go on tile 1 and tile 2 gets an empty slice.
                    foreach (var line in lines.Skip(i * linesPerTile).Take(linesPerTile))
                    {
                        var text = new TextBlock
                                       {
                                           Text = line.First + " " + line.Second,
                                           FontSize = fontSize,
                                           Foreground = new SolidColorBrush(Colors.White)
                                       };
                        Canvas.SetLeft(text, 4);
                        Canvas.SetTop(text, canvas.Children.Count * lineHeight);
                        canvas.Children.Add(text);
                    }

                    var bitmap = new WriteableBitmap(TileSize, TileSize);
                    // The new bitmap is filled with an opaque colour first, so the text is drawn
                    // over a solid background.
                    int background = Color.FromArgb(255, 27, 161, 226).ToInt();
                    for (int pixel = 0; pixel < bitmap.Pixels.Length; pixel++)
                    {
                        bitmap.Pixels[pixel] = background;
                    }
                    bitmap.Render(canvas, null);
                    // Invalidate is the step that moves the rendered canvas into Pixels, so it has
                    // to come after Render and before SaveJpeg.
                    bitmap.Invalidate();

                    string file = TileFolder + "tile" + (i + 1) + ".jpg";
                    using (var stream = store.CreateFile(file))
                    {
                        bitmap.SaveJpeg(stream, TileSize, TileSize, 0, 90);
                    }
                    // The data passed holds only BackgroundImage. The file is rewritten on every
                    // call under the same name.
                    tiles[i].Update(new StandardTileData { BackgroundImage = new Uri("isostore:/" + file, UriKind.Absolute) });
                }
            }
        }
    }
}
