/*
 * Enumerates economic station kinds, numbered 0 to 20 by position, so independent_trade is the
 * default value.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
  public enum EconomicStationType :uint
  {
    independent_trade,
    farm,
    iron_mine,
    smelter,
    factory,
    shipyard,
    habitat,
    parts_factory,
    gold_mine,
    titanium_mine,
    refinery,
    alloy_smelter,
    materials_factory,
    materials_lab,
    electronics_lab,
    mega_mall,
    goods_factory_a,
    goods_factory_b,
    goods_factory_c,
    pirates_cove,
    goo_factory,
  }
}
