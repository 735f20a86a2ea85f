using System.Collections.Generic;
using SyviMex.Json;
using SyviMex.Maproom;
using Xunit;

namespace Maproom.Tests
{
    public class TileMathsTests
    {
        [Fact]
        public void TileIndexBboxCoversTheLonLatBox()
        {
            // zoom 2: 4 tiles a side; lon -90..90 and lat -40..40 span tiles 1..2 both ways.
            SwneI tiles = BoundingBox.GetTileIndexBbox(new SwneD(-40, -90, 40, 90), 2);
            Assert.Equal("2 1 1 2", tiles.ToString());
        }
    }
}
