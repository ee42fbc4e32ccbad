// Stand-in for 2D Toolkit's tile map namespace: one file imports it and uses none of its types.
namespace tk2dRuntime.TileMap
{
}
