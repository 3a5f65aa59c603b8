/*
 * Models one trading station of the economy as a set of step objects, wired up according to the
 * station type. The constructor fills storage, capacity and starting prices, then places the same
 * step instances into up to four arrays. update runs logic on every tick, writeData and readData
 * persist data, configure runs config once, and listWares and listOffers delegate to sales.
 * Alongside this, each node keeps a cache of rolled shop inventories in shops. getShopStorage
 * fills that cache on demand, and update drops it when shopTimer runs out. A node must be
 * constructed with its saved type before readData is called, because the file holds only step
 * state and not which steps exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// One economic station. The constructor picks its stock, capacities, prices and behaviour
    /// pipelines from its station type. `update` runs the `logic` pipeline, and
    /// `writeData`/`readData` persist its state.
    /// </summary>
    public partial class EconomyNode
    {
        /// <summary>
        /// Not part of the saved data. ToString appends it after the type name.
        /// </summary>
        public UInt64 id;
        public EconomicStationType type;
        /// <summary>
        /// Together with grid, this locates the node. grid picks a cell, and position is an offset
        /// added to that cell, scaled down by 100000 in distance.
        /// </summary>
        public Vector2 position;
        public Point grid;
        /// <summary>
        /// Current stock per item type, kept as float so the fractional per-tick rates below can
        /// accumulate.
        /// </summary>
        public Dictionary<InventoryItemType, float> storage = new Dictionary<InventoryItemType, float>();
        /// <summary>
        /// Upper limit per item type. Its key set also decides which goods the all-goods station
        /// types trade.
        /// </summary>
        public Dictionary<InventoryItemType, int> capacity = new Dictionary<InventoryItemType, int>();
        /// <summary>
        /// Prices at which this node sells each good. The constructor sets the ITEMBAG default
        /// value for every good in the trade step's sold list.
        /// </summary>
        public Dictionary<InventoryItemType, float> salesPrices = new Dictionary<InventoryItemType, float>();
        /// <summary>
        /// Prices this node offers when buying, filled the same way from the purchased list. A good
        /// that is in both lists has an entry in both dictionaries.
        /// </summary>
        public Dictionary<InventoryItemType, float> offerPrices = new Dictionary<InventoryItemType, float>();

        /// <summary>
        /// Cached shop inventories, keyed by loot table. Null means none are cached, and it is also
        /// the flag `update` and `writeData` test.
        /// </summary>
        private Dictionary<LootTableType, Storage> shops;
        /// <summary>
        /// Seconds-style countdown in the same units as `update`'s `elapsed`. It only runs down
        /// while `shops` is non-null.
        /// </summary>
        public float shopTimer;
        /// <summary>
        /// Game phase the cached shops were rolled for. A phase change forces a re-roll when a game
        /// is active.
        /// </summary>
        public int shopPhase;

        /// <summary>
        /// Converts both nodes to grid units: each grid cell spans 100000 position units. A node at
        /// grid (2,0) with position (50000,0) sits at 2.5, so its distance to a node at grid (0,0),
        /// position (0,0) is 2.5.
        /// </summary>
        public static float distance(EconomyNode a, EconomyNode b)
        {
            // The offset is not wrapped into the cell. A position of 150000 in cell 1 lands at
            // 2.5, the same spot as 50000 in cell 2.
            Vector2 aPos = new Vector2(a.grid.X,a.grid.Y)+a.position/100000f;
            Vector2 bPos = new Vector2(b.grid.X,b.grid.Y)+b.position/100000f;
            // Straight-line distance. Grid (0,0) with position (30000,40000) against the origin
            // gives sqrt(0.3² + 0.4²) = 0.5.
            return Vector2.Distance(aPos,bPos);
        }
        /// <summary>
        /// Same grid-unit measure as above, but against a loose spot given by its position and grid
        /// cell instead of a second node.
        /// </summary>
        public static float distance(EconomyNode a, Vector2 spot, Point grid)
        {
            // Both sides use the same scaling, so results can be compared directly with the
            // node-to-node overload.
            Vector2 aPos = new Vector2(a.grid.X,a.grid.Y)+a.position/100000f;
            Vector2 bPos = new Vector2(grid.X,grid.Y)+spot/100000f;
            return Vector2.Distance(aPos,bPos);
        }

        public string description()
        {
            // Returns only the type name, without the id that ToString adds.
            return type.ToString();
        }

        public override string ToString()
        {
            // For example, a smelter with id 42 prints as "smelter 42".
            return type.ToString() + " " + id.ToString();
        }

        /// <summary>
        /// Nested steps such as EconConsumeItem multiply their rates by this constant, so a rate of
        /// 0.05 per unit of elapsed removes only 0.025.
        /// </summary>
        const float masterRateMod = 0.5f;
        /// <summary>
        /// Runs in array order on every `update`, so the position of each step within the array
        /// changes the result.
        /// </summary>
        public EconomyLogic[] logic;
        /// <summary>
        /// Per-step state saved and loaded in array order. Saved files depend on both the length
        /// and the order of this array for the node's type.
        /// </summary>
        public EconomyData[] data;
        /// <summary>
        /// Steps run once by `configure`. Null for types that set none.
        /// </summary>
        public EconomyStationBuilder[] config;
        /// <summary>
        /// Steps that list goods and offers to traders. Null for types that set none.
        /// </summary>
        public EconomySales[] sales;
        /// <summary>
        /// Fills stock and capacity for every tradeable good, used by the shipyard, mega mall and
        /// independent trade stations. `Next(n)` yields 0..n-1, so `Next(500)+2000` gives 2000 to
        /// 2499 and `Next(4000)` gives 0 to 3999.
        /// </summary>
        private void addAllTradeTypes()
        {
            // Indexer assignment overwrites, so calling this on a node that already holds a good
            // replaces its stock rather than adding to it. Twenty-six goods are filled in total,
            // and those 26 keys later size the trade lists.
            storage[InventoryItemType.snacks] = RANDOM.Next(500)+2000;
            capacity[InventoryItemType.snacks] = 6000;

            // Parts use a smaller band: 200 to 399 in stock against an 800 cap.
            storage[InventoryItemType.assorted_parts] = RANDOM.Next(200)+200;
            capacity[InventoryItemType.assorted_parts] = 800;

            storage[InventoryItemType.iron_ore] = RANDOM.Next(4000);
            capacity[InventoryItemType.iron_ore] = 6000;
            storage[InventoryItemType.iron_ingots] = RANDOM.Next(4000);
            capacity[InventoryItemType.iron_ingots] = 6000;
            storage[InventoryItemType.gold_ore] = RANDOM.Next(4000);
            capacity[InventoryItemType.gold_ore] = 6000;
            storage[InventoryItemType.gold_wire] = RANDOM.Next(4000);
            capacity[InventoryItemType.gold_wire] = 6000;
            storage[InventoryItemType.titanium_ore] = RANDOM.Next(4000);
            capacity[InventoryItemType.titanium_ore] = 6000;
            // Rhodium and mitraxit start lower than the other ores, at 0 to 2999 and 0 to 1999,
            // each under a 6000 cap.
            storage[InventoryItemType.rhodium_ore] = RANDOM.Next(3000);
            capacity[InventoryItemType.rhodium_ore] = 6000;
            storage[InventoryItemType.mitraxit_ore] = RANDOM.Next(2000);
            capacity[InventoryItemType.mitraxit_ore] = 6000;
            storage[InventoryItemType.titanium_alloy] = RANDOM.Next(4000);
            capacity[InventoryItemType.titanium_alloy] = 6000;
            storage[InventoryItemType.cliftonite_ore] = RANDOM.Next(4000);
            capacity[InventoryItemType.cliftonite_ore] = 6000;
            storage[InventoryItemType.silicate_ore] = RANDOM.Next(4000);
            capacity[InventoryItemType.silicate_ore] = 6000;
            storage[InventoryItemType.graphite] = RANDOM.Next(4000);
            capacity[InventoryItemType.graphite] = 6000;
            storage[InventoryItemType.silicon] = RANDOM.Next(4000);
            capacity[InventoryItemType.silicon] = 6000;
            storage[InventoryItemType.carbon_nanotubes] = RANDOM.Next(4000);
            capacity[InventoryItemType.carbon_nanotubes] = 6000;
            storage[InventoryItemType.graphene_sheets] = RANDOM.Next(4000);
            capacity[InventoryItemType.graphene_sheets] = 6000;
            storage[InventoryItemType.field_coils] = RANDOM.Next(4000);
            capacity[InventoryItemType.field_coils] = 6000;
            storage[InventoryItemType.electronic_components] = RANDOM.Next(4000);
            capacity[InventoryItemType.electronic_components] = 6000;
            storage[InventoryItemType.armor_plating] = RANDOM.Next(4000);
            capacity[InventoryItemType.armor_plating] = 6000;
            storage[InventoryItemType.thermal_plating] = RANDOM.Next(4000);
            capacity[InventoryItemType.thermal_plating] = 6000;
            storage[InventoryItemType.structural_components] = RANDOM.Next(4000);
            capacity[InventoryItemType.structural_components] = 6000;
            storage[InventoryItemType.steel_ingots] = RANDOM.Next(4000);
            capacity[InventoryItemType.steel_ingots] = 6000;
            storage[InventoryItemType.titanium_ingots] = RANDOM.Next(4000);
            capacity[InventoryItemType.titanium_ingots] = 6000;
            // Consumer goods start at 2000 to 2499, like snacks, so the shipyard and the mall that
            // consume them begin with at least 2000.
            storage[InventoryItemType.consumer_goods] = RANDOM.Next(500)+2000;
            capacity[InventoryItemType.consumer_goods] = 6000;

            // Exotic matter always starts empty, with a capacity ten times that of ordinary goods.
            storage[InventoryItemType.exotic_matter] = 0;
            capacity[InventoryItemType.exotic_matter] = 60000;
            // Goo starts between 10000 and 10499 out of 60000, far above the other goods.
            storage[InventoryItemType.grey_goo] = RANDOM.Next(500)+10000;
            capacity[InventoryItemType.grey_goo] = 60000;
        }
        /// <summary>
        /// Builds the station's stock and pipelines from its type. Stock amounts are random per
        /// instance, so two nodes of the same type differ until `readData` overwrites them.
        /// </summary>
        public EconomyNode(EconomicStationType t)
        {
            // type is set before the switch, so it is known even for types that return early.
            type = t;
            // Every case builds fresh step objects, so no two nodes share a step instance.
            switch (type)
            {
                // Unlisted types return here with every pipeline array left null.
                default:
                    return;
                // Pirates' cove stocks only three goods: crystal shards and exotic matter start at
                // 0, and snacks start at 2000 to 2499. It holds no parts or goo.
                case EconomicStationType.pirates_cove:
                {
                    storage[InventoryItemType.crystal_shard] = 0;
                    capacity[InventoryItemType.crystal_shard] = 6000;

                    storage[InventoryItemType.snacks] = RANDOM.Next(500)+2000;
                    capacity[InventoryItemType.snacks] = 6000;

                    storage[InventoryItemType.exotic_matter] = 0;
                    capacity[InventoryItemType.exotic_matter] = 60000;

                    // Both rates are 0.5, so each good loses 0.5 × 0.5 = 0.25 per unit of elapsed.
                    // A starting 2000 snacks last 8000 units if nothing is bought. Shards start at
                    // 0, so the clamp in EconConsumeItem keeps them at 0 until some arrive.
                    EconConsumeItem consumption = new EconConsumeItem();
                    consumption.consumption[InventoryItemType.crystal_shard] = 0.5f;
                    consumption.consumption[InventoryItemType.snacks] = 0.5f;

                    EconTradeGoods trades = new EconTradeGoods();
                    // The purchased list is sized from `capacity`, so all stock entries must be
                    // added before this point. Otherwise those goods are neither bought nor
                    // priced.
                    trades.purchased = new InventoryItemType[capacity.Keys.Count];
                    // Pirates only buy and never sell, so `salesPrices` stays empty for this type.
                    trades.sold = new InventoryItemType[0];
                    // ti walks the array in step with the keys. After the loop it equals the key
                    // count, so no slot is left unset.
                    int ti = 0;
                    foreach (InventoryItemType i in capacity.Keys)
                    {
                        trades.purchased[ti] = i;
                        ti++;
                    }
                    // Every traded good starts at its default value in both directions. Buy and
                    // sell prices only diverge through later logic or loaded data.
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    // These locals are the same objects seen through each interface. trades sits
                    // in logic, data and sales at once, so the state the trade step changes while
                    // ticking is what gets saved and what the sales calls work with.
                    EconomyLogic consumptionLogic = consumption;
                    EconomyLogic tradeLogic = trades;

                    DeleteExoticMatter deleteExoticMatter = new DeleteExoticMatter();
                    // Trade runs before consumption, so goods bought in a tick are available to be
                    // consumed in the same tick.
                    this.logic = new EconomyLogic[3] {
                        tradeLogic,
                        consumptionLogic,

                        deleteExoticMatter
                    };

                    EconomyData tradeData = trades;
                    EconomyData consumeData = consumption;
                    // Only steps with saved state go here. The exotic matter step has none, so it
                    // appears in `logic` but not in `data`.
                    this.data = new EconomyData[2] {
                        tradeData,
                        consumeData,
                    };

                    // sales is set but config stays null, so listWares and listOffers reach the
                    // trade step while configure does nothing for pirates.
                    this.sales = new EconomySales[1] { trades };
                }
                break;
                case EconomicStationType.shipyard:
                {
                    // All 26 goods are filled before the trade lists are sized from capacity, so
                    // the shipyard buys and sells every one of them.
                    addAllTradeTypes();

                    // The crew step is the one object placed in logic, data and config alike, so
                    // configure, update and saves all act on this instance.
                    EconCrewProductionMult crewProduction = new EconCrewProductionMult();
                    // Starts fully crewed: crew count equals crew needed.
                    crewProduction.crewNeeded = 5;
                    crewProduction.crewCount = 5;

                    // Consumer goods drain at 0.05 × 0.5 = 0.025 per unit of elapsed. From the
                    // 2000 to 2499 start, that takes 80000 to about 100000 units without resupply.
                    EconConsumeItem consumption = new EconConsumeItem();
                    consumption.consumption[InventoryItemType.consumer_goods] = 0.05f;

                    EconTradeGoods trades = new EconTradeGoods();
                    // Every good held is both bought and sold here, because both lists come from
                    // the same `capacity` keys.
                    trades.purchased = new InventoryItemType[capacity.Keys.Count];
                    // sold is sized separately but filled in the same loop, so both arrays hold
                    // identical keys at the same indices.
                    trades.sold = new InventoryItemType[capacity.Keys.Count];
                    int ti = 0;
                    foreach (InventoryItemType i in capacity.Keys)
                    {
                        trades.purchased[ti] = i;
                        trades.sold[ti] = i;
                        ti++;
                    }
                    // Both loops write the same 26 keys with the same default, so each good's buy
                    // and sell prices start equal.
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    EconomyLogic crewLogic = crewProduction;
                    EconomyLogic consumptionLogic = consumption;
                    EconomyLogic tradeLogic = trades;

                    DeleteExoticMatter deleteExoticMatter = new DeleteExoticMatter();
                    // Crew runs first so its effect is in place before trade and consumption run
                    // in the same tick.
                    this.logic = new EconomyLogic[4] {
                        crewLogic,
                        tradeLogic,
                        consumptionLogic,

                        deleteExoticMatter
                    };

                    EconomyData crewData = crewProduction;
                    EconomyData tradeData = trades;
                    EconomyData consumeData = consumption;
                    // Saved shipyard state is crew, then trade, then consumption. Reordering this
                    // array would make older shipyard saves read the wrong bytes into each step.
                    this.data = new EconomyData[3] {
                        crewData,
                        tradeData,
                        consumeData,
                    };

                    // Crew is the only step that receives `configure`.
                    this.config = new EconomyStationBuilder[1] { crewProduction };

                    this.sales = new EconomySales[1] { trades };
                }
                break;
                case EconomicStationType.mega_mall:
                {
                    // The mega mall matches the shipyard in stock, trade lists and step order.
                    // Only the crew size and the extra goo consumption differ.
                    addAllTradeTypes();

                    EconCrewProductionMult crewProduction = new EconCrewProductionMult();
                    // Nine crew, instead of the five used by every other crewed type.
                    crewProduction.crewNeeded = 9;
                    crewProduction.crewCount = 9;

                    EconConsumeItem consumption = new EconConsumeItem();
                    consumption.consumption[InventoryItemType.consumer_goods] = 0.05f;
                    // Goo drains at 0.0005 × 0.5 = 0.00025 per unit of elapsed, so the 10000 to
                    // 10499 starting goo lasts at least 40 million units.
                    consumption.consumption[InventoryItemType.grey_goo] = 0.0005f;

                    EconTradeGoods trades = new EconTradeGoods();
                    trades.purchased = new InventoryItemType[capacity.Keys.Count];
                    trades.sold = new InventoryItemType[capacity.Keys.Count];
                    int ti = 0;
                    foreach (InventoryItemType i in capacity.Keys)
                    {
                        trades.purchased[ti] = i;
                        trades.sold[ti] = i;
                        ti++;
                    }
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    EconomyLogic crewLogic = crewProduction;
                    EconomyLogic consumptionLogic = consumption;
                    EconomyLogic tradeLogic = trades;

                    DeleteExoticMatter deleteExoticMatter = new DeleteExoticMatter();
                    this.logic = new EconomyLogic[4] {
                        crewLogic,
                        tradeLogic,
                        consumptionLogic,

                        deleteExoticMatter
                    };

                    EconomyData crewData = crewProduction;
                    EconomyData tradeData = trades;
                    EconomyData consumeData = consumption;
                    this.data = new EconomyData[3] {
                        crewData,
                        tradeData,
                        consumeData,
                    };

                    this.config = new EconomyStationBuilder[1] { crewProduction };

                    this.sales = new EconomySales[1] { trades };
                }
                break;
                case EconomicStationType.goods_factory_a:
                {
                    // Factory A stocks snacks, parts, its two inputs, its output and goo. Consumer
                    // goods start at 0 to 3999 here, unlike the 2000 floor set by
                    // addAllTradeTypes.
                    storage[InventoryItemType.snacks] = RANDOM.Next(500)+2000;
                    capacity[InventoryItemType.snacks] = 6000;

                    storage[InventoryItemType.assorted_parts] = RANDOM.Next(200)+200;
                    capacity[InventoryItemType.assorted_parts] = 800;

                    storage[InventoryItemType.electronic_components] = RANDOM.Next(4000);
                    capacity[InventoryItemType.electronic_components] = 6000;
                    storage[InventoryItemType.armor_plating] = RANDOM.Next(4000);
                    capacity[InventoryItemType.armor_plating] = 6000;
                    storage[InventoryItemType.consumer_goods] = RANDOM.Next(4000);
                    capacity[InventoryItemType.consumer_goods] = 6000;

                    // Factories start with up to 8999 goo out of 10000, a tighter limit than the
                    // 60000 given by `addAllTradeTypes`.
                    storage[InventoryItemType.grey_goo] = RANDOM.Next(9000);
                    capacity[InventoryItemType.grey_goo] = 10000;

                    // Only goo is consumed directly. The factory's inputs are listed in the
                    // produce step instead.
                    EconConsumeItem consumption = new EconConsumeItem();
                    consumption.consumption[InventoryItemType.grey_goo] = 0.0005f;

                    EconCrewProductionMult crewProduction = new EconCrewProductionMult();
                    crewProduction.crewNeeded = 5;
                    crewProduction.crewCount = 5;

                    // The configured rates pair 0.01 consumer goods with 0.01 each of armor
                    // plating and electronic components.
                    EconProduceItem produceItem = new EconProduceItem();
                    produceItem.production[InventoryItemType.consumer_goods] = 0.01f;
                    // Parts wear at 0.00005 per unit, 200 times slower than the 0.01 plate and
                    // component inputs.
                    produceItem.consumption[InventoryItemType.assorted_parts] = 0.00005f;
                    produceItem.consumption[InventoryItemType.armor_plating] = 0.01f;
                    produceItem.consumption[InventoryItemType.electronic_components] = 0.01f;

                    EconTradeGoods trades = new EconTradeGoods();
                    // Five goods are bought and two are sold, so offerPrices gets five keys and
                    // salesPrices two. Consumer goods are sold but never bought back, and snacks
                    // are bought but never sold.
                    trades.purchased = new InventoryItemType[] {
                        InventoryItemType.snacks,
                        InventoryItemType.assorted_parts,
                        InventoryItemType.electronic_components,
                        InventoryItemType.armor_plating,
                        InventoryItemType.grey_goo,
                    };
                    // Goo appears in both lists, so it is bought and sold at the same default
                    // price.
                    trades.sold = new InventoryItemType[] {
                        InventoryItemType.consumer_goods,
                        InventoryItemType.grey_goo,
                    };
                    // `produced` and `critical` mark output and input goods for the trade step.
                    // These markers are separate from the purchased and sold lists above.
                    trades.produced.Add(InventoryItemType.consumer_goods);
                    trades.critical.Add(InventoryItemType.assorted_parts);
                    trades.critical.Add(InventoryItemType.electronic_components);
                    trades.critical.Add(InventoryItemType.armor_plating);
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    EconomyLogic consumptionLogic = consumption;
                    EconomyLogic crewLogic = crewProduction;
                    EconomyLogic produceLogic = produceItem;
                    EconomyLogic tradeLogic = trades;

                    // Factories put trade before production, so goods bought in a tick can feed
                    // that tick's production.
                    this.logic = new EconomyLogic[4] {
                        crewLogic,
                        tradeLogic,
                        produceLogic,
                        consumptionLogic,
                    };

                    EconomyData crewData = crewProduction;
                    EconomyData produceData = produceItem;
                    EconomyData tradeData = trades;
                    EconomyData consumeData = consumption;
                    // This order must match `logic` only where saved files expect it, because
                    // `readData` reads `data` in exactly this sequence.
                    this.data = new EconomyData[4] {
                        crewData,
                        tradeData,
                        produceData,
                        consumeData,
                    };

                    // As in every crewed type, config holds only the crew step and sales only the
                    // trade step.
                    this.config = new EconomyStationBuilder[1] { crewProduction };
                    this.sales = new EconomySales[1] { trades };

                }
                break;
                case EconomicStationType.goods_factory_b:
                {
                    // Factory B differs from A only in its inputs: titanium alloy, thermal plating
                    // and steel ingots replace armor plating and electronic components.
                    storage[InventoryItemType.snacks] = RANDOM.Next(500)+2000;
                    capacity[InventoryItemType.snacks] = 6000;

                    storage[InventoryItemType.assorted_parts] = RANDOM.Next(200)+200;
                    capacity[InventoryItemType.assorted_parts] = 800;

                    storage[InventoryItemType.titanium_alloy] = RANDOM.Next(4000);
                    capacity[InventoryItemType.titanium_alloy] = 6000;
                    storage[InventoryItemType.thermal_plating] = RANDOM.Next(4000);
                    capacity[InventoryItemType.thermal_plating] = 6000;
                    storage[InventoryItemType.steel_ingots] = RANDOM.Next(4000);
                    capacity[InventoryItemType.steel_ingots] = 6000;
                    storage[InventoryItemType.consumer_goods] = RANDOM.Next(4000);
                    capacity[InventoryItemType.consumer_goods] = 6000;

                    storage[InventoryItemType.grey_goo] = RANDOM.Next(9000);
                    capacity[InventoryItemType.grey_goo] = 10000;

                    EconConsumeItem consumption = new EconConsumeItem();
                    consumption.consumption[InventoryItemType.grey_goo] = 0.0005f;

                    EconCrewProductionMult crewProduction = new EconCrewProductionMult();
                    crewProduction.crewNeeded = 5;
                    crewProduction.crewCount = 5;

                    // Thermal plating is set at 0.01, while steel and titanium alloy are set at
                    // 0.005 each, against 0.01 consumer goods out.
                    EconProduceItem produceItem = new EconProduceItem();
                    produceItem.production[InventoryItemType.consumer_goods] = 0.01f;
                    produceItem.consumption[InventoryItemType.assorted_parts] = 0.00005f;
                    produceItem.consumption[InventoryItemType.thermal_plating] = 0.01f;
                    produceItem.consumption[InventoryItemType.steel_ingots] = 0.005f;
                    produceItem.consumption[InventoryItemType.titanium_alloy] = 0.005f;

                    EconTradeGoods trades = new EconTradeGoods();
                    // Six goods are bought and two are sold. Apart from snacks and goo, the bought
                    // goods are exactly the ones marked critical below.
                    trades.purchased = new InventoryItemType[] {
                        InventoryItemType.snacks,
                        InventoryItemType.assorted_parts,
                        InventoryItemType.steel_ingots,
                        InventoryItemType.titanium_alloy,
                        InventoryItemType.thermal_plating,
                        InventoryItemType.grey_goo,
                    };
                    trades.sold = new InventoryItemType[] {
                        InventoryItemType.consumer_goods,
                        InventoryItemType.grey_goo,
                    };
                    trades.produced.Add(InventoryItemType.consumer_goods);
                    trades.critical.Add(InventoryItemType.assorted_parts);
                    trades.critical.Add(InventoryItemType.titanium_alloy);
                    trades.critical.Add(InventoryItemType.thermal_plating);
                    trades.critical.Add(InventoryItemType.steel_ingots);
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    EconomyLogic consumptionLogic = consumption;
                    EconomyLogic crewLogic = crewProduction;
                    EconomyLogic produceLogic = produceItem;
                    EconomyLogic tradeLogic = trades;

                    this.logic = new EconomyLogic[4] {
                        crewLogic,
                        tradeLogic,
                        produceLogic,
                        consumptionLogic,
                    };

                    EconomyData crewData = crewProduction;
                    EconomyData produceData = produceItem;
                    EconomyData tradeData = trades;
                    EconomyData consumeData = consumption;
                    // Factories A, B and C all save crew, trade, produce and consumption, in that
                    // order.
                    this.data = new EconomyData[4] {
                        crewData,
                        tradeData,
                        produceData,
                        consumeData,
                    };

                    this.config = new EconomyStationBuilder[1] { crewProduction };
                    this.sales = new EconomySales[1] { trades };

                }
                break;
                case EconomicStationType.goods_factory_c:
                {
                    // Factory C takes field coils and structural components as its inputs.
                    storage[InventoryItemType.snacks] = RANDOM.Next(500)+2000;
                    capacity[InventoryItemType.snacks] = 6000;

                    storage[InventoryItemType.assorted_parts] = RANDOM.Next(200)+200;
                    capacity[InventoryItemType.assorted_parts] = 800;

                    storage[InventoryItemType.field_coils] = RANDOM.Next(4000);
                    capacity[InventoryItemType.field_coils] = 6000;
                    storage[InventoryItemType.structural_components] = RANDOM.Next(4000);
                    capacity[InventoryItemType.structural_components] = 6000;
                    storage[InventoryItemType.consumer_goods] = RANDOM.Next(4000);
                    capacity[InventoryItemType.consumer_goods] = 6000;

                    storage[InventoryItemType.grey_goo] = RANDOM.Next(9000);
                    capacity[InventoryItemType.grey_goo] = 10000;

                    EconConsumeItem consumption = new EconConsumeItem();
                    consumption.consumption[InventoryItemType.grey_goo] = 0.0005f;

                    EconCrewProductionMult crewProduction = new EconCrewProductionMult();
                    crewProduction.crewNeeded = 5;
                    crewProduction.crewCount = 5;

                    // Both inputs are set at 0.01, equal to the consumer goods rate.
                    EconProduceItem produceItem = new EconProduceItem();
                    produceItem.production[InventoryItemType.consumer_goods] = 0.01f;
                    produceItem.consumption[InventoryItemType.assorted_parts] = 0.00005f;
                    produceItem.consumption[InventoryItemType.structural_components] = 0.01f;
                    produceItem.consumption[InventoryItemType.field_coils] = 0.01f;

                    EconTradeGoods trades = new EconTradeGoods();
                    // Five goods are bought and two are sold, mirroring factory A with its inputs
                    // swapped.
                    trades.purchased = new InventoryItemType[] {
                        InventoryItemType.snacks,
                        InventoryItemType.assorted_parts,
                        InventoryItemType.structural_components,
                        InventoryItemType.field_coils,
                        InventoryItemType.grey_goo,
                    };
                    trades.sold = new InventoryItemType[] {
                        InventoryItemType.consumer_goods,
                        InventoryItemType.grey_goo,
                    };
                    trades.produced.Add(InventoryItemType.consumer_goods);
                    trades.critical.Add(InventoryItemType.assorted_parts);
                    trades.critical.Add(InventoryItemType.structural_components);
                    trades.critical.Add(InventoryItemType.field_coils);
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    EconomyLogic consumptionLogic = consumption;
                    EconomyLogic crewLogic = crewProduction;
                    EconomyLogic produceLogic = produceItem;
                    EconomyLogic tradeLogic = trades;

                    this.logic = new EconomyLogic[4] {
                        crewLogic,
                        tradeLogic,
                        produceLogic,
                        consumptionLogic,
                    };

                    EconomyData crewData = crewProduction;
                    EconomyData produceData = produceItem;
                    EconomyData tradeData = trades;
                    EconomyData consumeData = consumption;
                    this.data = new EconomyData[4] {
                        crewData,
                        tradeData,
                        produceData,
                        consumeData,
                    };

                    this.config = new EconomyStationBuilder[1] { crewProduction };
                    this.sales = new EconomySales[1] { trades };

                }
                break;
                case EconomicStationType.independent_trade:
                {
                    // Independent trade holds all 26 goods, like the shipyard, but consumes only
                    // goo, so its consumer goods are never drained by this node.
                    addAllTradeTypes();

                    // 0.0005 × 0.5 gives 0.00025 goo per unit of elapsed. Every station that
                    // consumes goo uses this same rate.
                    EconConsumeItem consumption = new EconConsumeItem();
                    consumption.consumption[InventoryItemType.grey_goo] = 0.0005f;

                    EconCrewProductionMult crewProduction = new EconCrewProductionMult();
                    crewProduction.crewNeeded = 5;
                    crewProduction.crewCount = 5;

                    EconTradeGoods trades = new EconTradeGoods();
                    // The buy and sell lists are both the 26 capacity keys, as in the shipyard and
                    // the mall.
                    trades.purchased = new InventoryItemType[capacity.Keys.Count];
                    trades.sold = new InventoryItemType[capacity.Keys.Count];
                    int ti = 0;
                    foreach (InventoryItemType i in capacity.Keys)
                    {
                        trades.purchased[ti] = i;
                        trades.sold[ti] = i;
                        ti++;
                    }
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    EconomyLogic crewLogic = crewProduction;
                    EconomyLogic consumptionLogic = consumption;
                    EconomyLogic tradeLogic = trades;

                    DeleteExoticMatter deleteExoticMatter = new DeleteExoticMatter();
                    // Unlike the other types, exotic matter is deleted here before consumption
                    // runs.
                    this.logic = new EconomyLogic[4] {
                        crewLogic,
                        tradeLogic,
                        
                        deleteExoticMatter,

                        consumptionLogic,
                    };

                    EconomyData crewData = crewProduction;
                    EconomyData tradeData = trades;
                    EconomyData consumeData = consumption;
                    // Three saved steps, the same shape as the shipyard's: crew, trade,
                    // consumption.
                    this.data = new EconomyData[3] {
                        crewData,
                        tradeData,
                        consumeData,
                    };

                    this.config = new EconomyStationBuilder[1] { crewProduction };

                    this.sales = new EconomySales[1] { trades };
                }
                break;
                case EconomicStationType.farm:
                {
                    // The farm holds only snacks, parts and goo. Snacks are both its 2000 to 2499
                    // starting stock and its output.
                    storage[InventoryItemType.snacks] = RANDOM.Next(500)+2000;
                    capacity[InventoryItemType.snacks] = 6000;

                    storage[InventoryItemType.assorted_parts] = RANDOM.Next(200)+200;
                    capacity[InventoryItemType.assorted_parts] = 800;

                    storage[InventoryItemType.grey_goo] = RANDOM.Next(9000);
                    capacity[InventoryItemType.grey_goo] = 10000;

                    EconConsumeItem consumption = new EconConsumeItem();
                    consumption.consumption[InventoryItemType.grey_goo] = 0.0005f;

                    EconCrewProductionMult crewProduction = new EconCrewProductionMult();
                    crewProduction.crewNeeded = 5;
                    crewProduction.crewCount = 5;

                    // Snacks are produced at 0.01, with parts at 0.00005 as the only input.
                    EconProduceItem produceItem = new EconProduceItem();
                    produceItem.production[InventoryItemType.snacks] = 0.01f;
                    produceItem.consumption[InventoryItemType.assorted_parts] = 0.00005f;

                    EconTradeGoods trades = new EconTradeGoods();
                    // Goo is the only good the farm both buys and sells. Parts are only bought,
                    // and snacks are only sold.
                    trades.purchased = new InventoryItemType[] {
                        InventoryItemType.assorted_parts,
                        InventoryItemType.grey_goo,
                    };
                    trades.sold = new InventoryItemType[] {
                        InventoryItemType.snacks,
                        InventoryItemType.grey_goo,
                    };
                    trades.critical.Add(InventoryItemType.assorted_parts);
                    trades.produced.Add(InventoryItemType.snacks);
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    EconomyLogic consumptionLogic = consumption;
                    EconomyLogic crewLogic = crewProduction;
                    EconomyLogic produceLogic = produceItem;
                    EconomyLogic tradeLogic = trades;

                    // Raw producers put production before trade, so goods made in a tick can be
                    // sold in the same tick.
                    this.logic = new EconomyLogic[4] {
                        crewLogic,
                        produceLogic,
                        tradeLogic,
                        consumptionLogic,
                    };

                    EconomyData crewData = crewProduction;
                    EconomyData produceData = produceItem;
                    EconomyData tradeData = trades;
                    EconomyData consumeData = consumption;
                    // The farm saves crew, produce, trade, consumption. This differs from the
                    // factories' crew, trade, produce, consumption, so the two byte layouts cannot
                    // be swapped even though they hold the same kinds of step.
                    this.data = new EconomyData[4] {
                        crewData,
                        produceData,
                        tradeData,
                        consumeData,
                    };

                    this.config = new EconomyStationBuilder[1] { crewProduction };

                    this.sales = new EconomySales[1] { trades };
                }
                break;
                case EconomicStationType.titanium_mine:
                {
                    // Mines hold their ores plus snacks, parts and goo, and their only produce
                    // input is parts.
                    storage[InventoryItemType.snacks] = RANDOM.Next(500)+2000;
                    capacity[InventoryItemType.snacks] = 6000;

                    storage[InventoryItemType.assorted_parts] = RANDOM.Next(200)+200;
                    capacity[InventoryItemType.assorted_parts] = 800;

                    storage[InventoryItemType.titanium_ore] = RANDOM.Next(4000);
                    capacity[InventoryItemType.titanium_ore] = 6000;
                    storage[InventoryItemType.silicate_ore] = RANDOM.Next(4000);
                    capacity[InventoryItemType.silicate_ore] = 6000;
                    // Rhodium starts low (0 to 499) and is produced at half the rate of titanium.
                    // Unlike other produced ores, it is not in the sold list.
                    storage[InventoryItemType.rhodium_ore] = RANDOM.Next(500);
                    capacity[InventoryItemType.rhodium_ore] = 6000;

                    storage[InventoryItemType.grey_goo] = RANDOM.Next(9000);
                    capacity[InventoryItemType.grey_goo] = 10000;

                    EconConsumeItem consumption = new EconConsumeItem();
                    consumption.consumption[InventoryItemType.grey_goo] = 0.0005f;

                    EconCrewProductionMult crewProduction = new EconCrewProductionMult();
                    crewProduction.crewNeeded = 5;
                    crewProduction.crewCount = 5;

                    // Titanium and silicate ore are set at 0.01 each and rhodium at 0.005, all
                    // against the same 0.00005 parts.
                    EconProduceItem produceItem = new EconProduceItem();
                    produceItem.production[InventoryItemType.titanium_ore] = 0.01f;
                    produceItem.production[InventoryItemType.silicate_ore] = 0.01f;
                    produceItem.production[InventoryItemType.rhodium_ore] = 0.005f;
                    produceItem.consumption[InventoryItemType.assorted_parts] = 0.00005f;

                    EconTradeGoods trades = new EconTradeGoods();
                    // Mines buy only parts, snacks and goo. None of their ores are bought.
                    trades.purchased = new InventoryItemType[] {
                        InventoryItemType.assorted_parts,
                        InventoryItemType.snacks,
                        InventoryItemType.grey_goo,
                    };
                    trades.sold = new InventoryItemType[] {
                        InventoryItemType.titanium_ore,
                        InventoryItemType.silicate_ore,
                        InventoryItemType.grey_goo,
                    };
                    trades.critical.Add(InventoryItemType.assorted_parts);
                    trades.produced.Add(InventoryItemType.titanium_ore);
                    trades.produced.Add(InventoryItemType.silicate_ore);
                    // Rhodium is marked as produced but is in neither trade list, so it gets no
                    // entry in offerPrices or salesPrices.
                    trades.produced.Add(InventoryItemType.rhodium_ore);
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    EconomyLogic consumptionLogic = consumption;
                    EconomyLogic crewLogic = crewProduction;
                    EconomyLogic produceLogic = produceItem;
                    EconomyLogic tradeLogic = trades;

                    this.logic = new EconomyLogic[4] {
                        crewLogic,
                        produceLogic,
                        tradeLogic,
                        consumptionLogic,
                    };

                    EconomyData crewData = crewProduction;
                    EconomyData produceData = produceItem;
                    EconomyData tradeData = trades;
                    EconomyData consumeData = consumption;
                    // Mines share the farm's saved order: crew, produce, trade, consumption.
                    this.data = new EconomyData[4] {
                        crewData,
                        produceData,
                        tradeData,
                        consumeData,
                    };

                    this.config = new EconomyStationBuilder[1] { crewProduction };

                    this.sales = new EconomySales[1] { trades };

                }
                break;
                case EconomicStationType.iron_mine:
                {
                    // The iron mine's ores are iron, silicate and cliftonite, each starting at 0
                    // to 3999.
                    storage[InventoryItemType.snacks] = RANDOM.Next(500)+2000;
                    capacity[InventoryItemType.snacks] = 6000;

                    storage[InventoryItemType.assorted_parts] = RANDOM.Next(200)+200;
                    capacity[InventoryItemType.assorted_parts] = 800;

                    storage[InventoryItemType.iron_ore] = RANDOM.Next(4000);
                    capacity[InventoryItemType.iron_ore] = 6000;
                    storage[InventoryItemType.silicate_ore] = RANDOM.Next(4000);
                    capacity[InventoryItemType.silicate_ore] = 6000;
                    storage[InventoryItemType.cliftonite_ore] = RANDOM.Next(4000);
                    capacity[InventoryItemType.cliftonite_ore] = 6000;

                    storage[InventoryItemType.grey_goo] = RANDOM.Next(9000);
                    capacity[InventoryItemType.grey_goo] = 10000;

                    EconConsumeItem consumption = new EconConsumeItem();
                    consumption.consumption[InventoryItemType.grey_goo] = 0.0005f;

                    EconCrewProductionMult crewProduction = new EconCrewProductionMult();
                    crewProduction.crewNeeded = 5;
                    crewProduction.crewCount = 5;

                    // Silicate is the fastest output at 0.015, iron is 0.01 and cliftonite 0.005.
                    EconProduceItem produceItem = new EconProduceItem();
                    produceItem.production[InventoryItemType.iron_ore] = 0.01f;
                    produceItem.production[InventoryItemType.silicate_ore] = 0.015f;
                    produceItem.production[InventoryItemType.cliftonite_ore] = 0.005f;
                    produceItem.consumption[InventoryItemType.assorted_parts] = 0.00005f;

                    EconTradeGoods trades = new EconTradeGoods();
                    trades.purchased = new InventoryItemType[] {
                        InventoryItemType.assorted_parts,
                        InventoryItemType.snacks,
                        InventoryItemType.grey_goo,
                    };
                    // All three produced ores are in the sold list, so each gets a sales price.
                    trades.sold = new InventoryItemType[] {
                        InventoryItemType.iron_ore,
                        InventoryItemType.silicate_ore,
                        InventoryItemType.cliftonite_ore,
                        InventoryItemType.grey_goo,
                    };
                    trades.critical.Add(InventoryItemType.assorted_parts);
                    trades.produced.Add(InventoryItemType.iron_ore);
                    trades.produced.Add(InventoryItemType.silicate_ore);
                    trades.produced.Add(InventoryItemType.cliftonite_ore);
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    EconomyLogic consumptionLogic = consumption;
                    EconomyLogic crewLogic = crewProduction;
                    EconomyLogic produceLogic = produceItem;
                    EconomyLogic tradeLogic = trades;

                    this.logic = new EconomyLogic[4] {
                        crewLogic,
                        produceLogic,
                        tradeLogic,
                        consumptionLogic,
                    };

                    EconomyData crewData = crewProduction;
                    EconomyData produceData = produceItem;
                    EconomyData tradeData = trades;
                    EconomyData consumeData = consumption;
                    this.data = new EconomyData[4] {
                        crewData,
                        produceData,
                        tradeData,
                        consumeData,
                    };

                    this.config = new EconomyStationBuilder[1] { crewProduction };

                    this.sales = new EconomySales[1] { trades };

                }
                break;
                case EconomicStationType.gold_mine:
                {
                    // The gold mine's ores are gold and cliftonite, so cliftonite is produced both
                    // here and at the iron mine.
                    storage[InventoryItemType.snacks] = RANDOM.Next(500)+2000;
                    capacity[InventoryItemType.snacks] = 6000;

                    storage[InventoryItemType.assorted_parts] = RANDOM.Next(200)+200;
                    capacity[InventoryItemType.assorted_parts] = 800;

                    storage[InventoryItemType.gold_ore] = RANDOM.Next(4000);
                    capacity[InventoryItemType.gold_ore] = 6000;
                    storage[InventoryItemType.cliftonite_ore] = RANDOM.Next(4000);
                    capacity[InventoryItemType.cliftonite_ore] = 6000;

                    storage[InventoryItemType.grey_goo] = RANDOM.Next(9000);
                    capacity[InventoryItemType.grey_goo] = 10000;

                    EconConsumeItem consumption = new EconConsumeItem();
                    consumption.consumption[InventoryItemType.grey_goo] = 0.0005f;

                    EconCrewProductionMult crewProduction = new EconCrewProductionMult();
                    crewProduction.crewNeeded = 5;
                    crewProduction.crewCount = 5;

                    // Gold at 0.01 and cliftonite at 0.005 are the same rates the iron mine uses
                    // for iron and cliftonite.
                    EconProduceItem produceItem = new EconProduceItem();
                    produceItem.production[InventoryItemType.gold_ore] = 0.01f;
                    produceItem.production[InventoryItemType.cliftonite_ore] = 0.005f;
                    produceItem.consumption[InventoryItemType.assorted_parts] = 0.00005f;

                    EconTradeGoods trades = new EconTradeGoods();
                    trades.purchased = new InventoryItemType[] {
                        InventoryItemType.assorted_parts,
                        InventoryItemType.snacks,
                        InventoryItemType.grey_goo,
                    };
                    trades.sold = new InventoryItemType[] {
                        InventoryItemType.gold_ore,
                        InventoryItemType.cliftonite_ore,
                        InventoryItemType.grey_goo,
                    };
                    trades.critical.Add(InventoryItemType.assorted_parts);
                    trades.produced.Add(InventoryItemType.gold_ore);
                    trades.produced.Add(InventoryItemType.cliftonite_ore);
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    EconomyLogic consumptionLogic = consumption;
                    EconomyLogic crewLogic = crewProduction;
                    EconomyLogic produceLogic = produceItem;
                    EconomyLogic tradeLogic = trades;

                    this.logic = new EconomyLogic[4] {
                        crewLogic,
                        produceLogic,
                        tradeLogic,
                        consumptionLogic,
                    };

                    EconomyData crewData = crewProduction;
                    EconomyData produceData = produceItem;
                    EconomyData tradeData = trades;
                    EconomyData consumeData = consumption;
                    this.data = new EconomyData[4] {
                        crewData,
                        produceData,
                        tradeData,
                        consumeData,
                    };

                    this.config = new EconomyStationBuilder[1] { crewProduction };

                    this.sales = new EconomySales[1] { trades };

                }
                break;
                case EconomicStationType.smelter:
                {
                    // The smelter stocks each ore beside its product: iron ore with iron ingots,
                    // gold ore with gold wire, and titanium ore with titanium ingots.
                    storage[InventoryItemType.snacks] = RANDOM.Next(500)+2000;
                    capacity[InventoryItemType.snacks] = 6000;

                    storage[InventoryItemType.assorted_parts] = RANDOM.Next(200)+200;
                    capacity[InventoryItemType.assorted_parts] = 800;

                    storage[InventoryItemType.iron_ore] = RANDOM.Next(4000);
                    capacity[InventoryItemType.iron_ore] = 6000;
                    storage[InventoryItemType.iron_ingots] = RANDOM.Next(4000);
                    capacity[InventoryItemType.iron_ingots] = 6000;

                    storage[InventoryItemType.gold_ore] = RANDOM.Next(4000);
                    capacity[InventoryItemType.gold_ore] = 6000;
                    storage[InventoryItemType.gold_wire] = RANDOM.Next(4000);
                    capacity[InventoryItemType.gold_wire] = 6000;

                    storage[InventoryItemType.titanium_ore] = RANDOM.Next(4000);
                    capacity[InventoryItemType.titanium_ore] = 6000;
                    storage[InventoryItemType.titanium_ingots] = RANDOM.Next(4000);
                    capacity[InventoryItemType.titanium_ingots] = 6000;

                    storage[InventoryItemType.grey_goo] = RANDOM.Next(9000);
                    capacity[InventoryItemType.grey_goo] = 10000;

                    EconConsumeItem consumption = new EconConsumeItem();
                    consumption.consumption[InventoryItemType.grey_goo] = 0.0005f;

                    EconCrewProductionMult crewProduction = new EconCrewProductionMult();
                    crewProduction.crewNeeded = 5;
                    crewProduction.crewCount = 5;

                    // Each ingot line is its own production step, turning 0.01 ore into 0.005
                    // ingot (a 2:1 loss). A shortage in one line does not involve the others.
                    EconProduceItem ironIngots = new EconProduceItem();
                    // Each of the three lines sets parts at 0.00005, so the smelter's parts total
                    // is 0.00015, three times that of a single-line station.
                    ironIngots.production[InventoryItemType.iron_ingots] = 0.005f;
                    ironIngots.consumption[InventoryItemType.assorted_parts] = 0.00005f;
                    ironIngots.consumption[InventoryItemType.iron_ore] = 0.01f;

                    EconProduceItem goldIngots = new EconProduceItem();
                    goldIngots.production[InventoryItemType.gold_wire] = 0.005f;
                    goldIngots.consumption[InventoryItemType.assorted_parts] = 0.00005f;
                    goldIngots.consumption[InventoryItemType.gold_ore] = 0.01f;

                    EconProduceItem titaniumIngots = new EconProduceItem();
                    titaniumIngots.production[InventoryItemType.titanium_ingots] = 0.005f;
                    titaniumIngots.consumption[InventoryItemType.assorted_parts] = 0.00005f;
                    titaniumIngots.consumption[InventoryItemType.titanium_ore] = 0.01f;

                    EconTradeGoods trades = new EconTradeGoods();
                    // Ores are bought and ingots are sold. No good is in both lists except goo.
                    trades.purchased = new InventoryItemType[] {
                        InventoryItemType.assorted_parts,
                        InventoryItemType.snacks,
                        InventoryItemType.iron_ore,
                        InventoryItemType.titanium_ore,
                        InventoryItemType.gold_ore,
                        InventoryItemType.grey_goo,
                    };
                    trades.sold = new InventoryItemType[] {
                        InventoryItemType.iron_ingots,
                        InventoryItemType.gold_wire,
                        InventoryItemType.titanium_ingots,
                        InventoryItemType.grey_goo,
                    };
                    trades.critical.Add(InventoryItemType.assorted_parts);
                    trades.critical.Add(InventoryItemType.iron_ore);
                    trades.critical.Add(InventoryItemType.gold_ore);
                    trades.critical.Add(InventoryItemType.titanium_ore);
                    trades.produced.Add(InventoryItemType.iron_ingots);
                    trades.produced.Add(InventoryItemType.gold_wire);
                    trades.produced.Add(InventoryItemType.titanium_ingots);
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    EconomyLogic consumptionLogic = consumption;
                    EconomyLogic crewLogic = crewProduction;
                    EconomyLogic ironLogic = ironIngots;
                    EconomyLogic goldLogic = goldIngots;
                    EconomyLogic titaniumLogic = titaniumIngots;
                    EconomyLogic tradeLogic = trades;

                    // The three lines run before trade, as in the mines, in the order iron, gold,
                    // titanium. Their only shared input is assorted parts.
                    this.logic = new EconomyLogic[6] {
                        crewLogic,
                        ironLogic,
                        goldLogic,
                        titaniumLogic,
                        tradeLogic,
                        consumptionLogic,
                    };

                    EconomyData crewData = crewProduction;
                    EconomyData ironData = ironIngots;
                    EconomyData goldData = goldIngots;
                    EconomyData titaniumData = titaniumIngots;
                    EconomyData tradeData = trades;
                    EconomyData consumeData = consumption;
                    // Six saved steps, in the same order as logic: crew, iron, gold, titanium,
                    // trade, consumption.
                    this.data = new EconomyData[6] {
                        crewData,
                        ironData,
                        goldData,
                        titaniumData,
                        tradeData,
                        consumeData,
                    };

                    this.config = new EconomyStationBuilder[1] { crewProduction };

                    this.sales = new EconomySales[1] { trades };

                }
                break;
                case EconomicStationType.alloy_smelter:
                {
                    // The alloy smelter stocks its inputs (graphite and both ingot types) beside
                    // its outputs (titanium alloy and steel ingots).
                    storage[InventoryItemType.snacks] = RANDOM.Next(500)+2000;
                    capacity[InventoryItemType.snacks] = 6000;

                    storage[InventoryItemType.assorted_parts] = RANDOM.Next(200)+200;
                    capacity[InventoryItemType.assorted_parts] = 800;

                    storage[InventoryItemType.graphite] = RANDOM.Next(4000);
                    capacity[InventoryItemType.graphite] = 6000;
                    storage[InventoryItemType.iron_ingots] = RANDOM.Next(4000);
                    capacity[InventoryItemType.iron_ingots] = 6000;

                    storage[InventoryItemType.titanium_ingots] = RANDOM.Next(4000);
                    capacity[InventoryItemType.titanium_ingots] = 6000;
                    storage[InventoryItemType.titanium_alloy] = RANDOM.Next(4000);
                    capacity[InventoryItemType.titanium_alloy] = 6000;

                    storage[InventoryItemType.steel_ingots] = RANDOM.Next(4000);
                    capacity[InventoryItemType.steel_ingots] = 6000;

                    storage[InventoryItemType.grey_goo] = RANDOM.Next(9000);
                    capacity[InventoryItemType.grey_goo] = 10000;

                    EconConsumeItem consumption = new EconConsumeItem();
                    consumption.consumption[InventoryItemType.grey_goo] = 0.0005f;

                    EconCrewProductionMult crewProduction = new EconCrewProductionMult();
                    crewProduction.crewNeeded = 5;
                    crewProduction.crewCount = 5;

                    EconProduceItem steelIngots = new EconProduceItem();
                    // Steel is set at 0.01 out from 0.01 iron ingots and 0.01 graphite.
                    steelIngots.production[InventoryItemType.steel_ingots] = 0.01f;
                    // The two alloy lines split the parts wear: each takes 0.000025, half the
                    // single-line rate.
                    steelIngots.consumption[InventoryItemType.assorted_parts] = 0.000025f;
                    steelIngots.consumption[InventoryItemType.iron_ingots] = 0.01f;
                    steelIngots.consumption[InventoryItemType.graphite] = 0.01f;

                    EconProduceItem titaniumAlloy = new EconProduceItem();
                    // Titanium alloy is set at 0.005 out from 0.01 titanium ingots and 0.01 iron
                    // ingots, half the steel output rate.
                    titaniumAlloy.production[InventoryItemType.titanium_alloy] = 0.005f;
                    titaniumAlloy.consumption[InventoryItemType.assorted_parts] = 0.000025f;
                    titaniumAlloy.consumption[InventoryItemType.titanium_ingots] = 0.01f;
                    // Both lines draw on `iron_ingots`, so they compete for that stock. Steel runs
                    // first in `logic`.
                    titaniumAlloy.consumption[InventoryItemType.iron_ingots] = 0.01f;

                    EconTradeGoods trades = new EconTradeGoods();
                    // Six goods are bought. Iron ingots alone feed both lines, at 0.02 combined.
                    trades.purchased = new InventoryItemType[] {
                        InventoryItemType.assorted_parts,
                        InventoryItemType.snacks,
                        InventoryItemType.iron_ingots,
                        InventoryItemType.titanium_ingots,
                        InventoryItemType.graphite,
                        InventoryItemType.grey_goo,
                    };
                    trades.sold = new InventoryItemType[] {
                        InventoryItemType.titanium_alloy,
                        InventoryItemType.steel_ingots,
                        InventoryItemType.grey_goo,
                    };
                    trades.critical.Add(InventoryItemType.assorted_parts);
                    trades.critical.Add(InventoryItemType.iron_ingots);
                    trades.critical.Add(InventoryItemType.graphite);
                    trades.critical.Add(InventoryItemType.titanium_ingots);
                    trades.produced.Add(InventoryItemType.titanium_alloy);
                    trades.produced.Add(InventoryItemType.steel_ingots);
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    EconomyLogic consumptionLogic = consumption;
                    EconomyLogic crewLogic = crewProduction;
                    EconomyLogic steelLogic = steelIngots;
                    EconomyLogic titaniumLogic = titaniumAlloy;
                    EconomyLogic tradeLogic = trades;

                    // Five steps, with steel ahead of titanium alloy and both ahead of trade.
                    this.logic = new EconomyLogic[5] {
                        crewLogic,
                        steelLogic,
                        titaniumLogic,
                        tradeLogic,
                        consumptionLogic,
                    };

                    EconomyData crewData = crewProduction;
                    // The local names here are reused from the smelter, but they hold the steel
                    // and titanium alloy steps in that order.
                    EconomyData ironData = steelIngots;
                    EconomyData goldData = titaniumAlloy;
                    EconomyData tradeData = trades;
                    EconomyData consumeData = consumption;
                    this.data = new EconomyData[5] {
                        crewData,
                        ironData,
                        goldData,
                        tradeData,
                        consumeData,
                    };

                    this.config = new EconomyStationBuilder[1] { crewProduction };

                    this.sales = new EconomySales[1] { trades };

                }
                break;
                case EconomicStationType.refinery:
                {
                    // The refinery pairs silicate ore with silicon, and cliftonite ore with
                    // graphite.
                    storage[InventoryItemType.snacks] = RANDOM.Next(500)+2000;
                    capacity[InventoryItemType.snacks] = 6000;

                    storage[InventoryItemType.assorted_parts] = RANDOM.Next(200)+200;
                    capacity[InventoryItemType.assorted_parts] = 800;

                    storage[InventoryItemType.graphite] = RANDOM.Next(4000);
                    capacity[InventoryItemType.graphite] = 6000;
                    storage[InventoryItemType.cliftonite_ore] = RANDOM.Next(4000);
                    capacity[InventoryItemType.cliftonite_ore] = 6000;

                    storage[InventoryItemType.silicon] = RANDOM.Next(4000);
                    capacity[InventoryItemType.silicon] = 6000;
                    storage[InventoryItemType.silicate_ore] = RANDOM.Next(4000);
                    capacity[InventoryItemType.silicate_ore] = 6000;

                    storage[InventoryItemType.grey_goo] = RANDOM.Next(9000);
                    capacity[InventoryItemType.grey_goo] = 10000;

                    EconConsumeItem consumption = new EconConsumeItem();
                    consumption.consumption[InventoryItemType.grey_goo] = 0.0005f;

                    EconCrewProductionMult crewProduction = new EconCrewProductionMult();
                    crewProduction.crewNeeded = 5;
                    crewProduction.crewCount = 5;

                    // Silicon is set at 0.015 output, higher than graphite's 0.01, and each of the
                    // two lines takes parts at 0.000025.
                    EconProduceItem silicon = new EconProduceItem();
                    silicon.production[InventoryItemType.silicon] = 0.015f;
                    silicon.consumption[InventoryItemType.assorted_parts] = 0.000025f;
                    // Silicon takes 0.03 ore for 0.015 output, so it yields half of its input.
                    silicon.consumption[InventoryItemType.silicate_ore] = 0.03f;

                    // Graphite is set at 0.01 out from 0.02 cliftonite ore, the same half ratio as
                    // the silicon line.
                    EconProduceItem graphite = new EconProduceItem();
                    graphite.production[InventoryItemType.graphite] = 0.01f;
                    graphite.consumption[InventoryItemType.assorted_parts] = 0.000025f;
                    graphite.consumption[InventoryItemType.cliftonite_ore] = 0.02f;

                    EconTradeGoods trades = new EconTradeGoods();
                    // Both ores are bought and both products sold. Parts and snacks are bought as
                    // well.
                    trades.purchased = new InventoryItemType[] {
                        InventoryItemType.assorted_parts,
                        InventoryItemType.snacks,
                        InventoryItemType.cliftonite_ore,
                        InventoryItemType.silicate_ore,
                        InventoryItemType.grey_goo,
                    };
                    trades.sold = new InventoryItemType[] {
                        InventoryItemType.silicon,
                        InventoryItemType.graphite,
                        InventoryItemType.grey_goo,
                    };
                    trades.critical.Add(InventoryItemType.assorted_parts);
                    trades.critical.Add(InventoryItemType.cliftonite_ore);
                    trades.critical.Add(InventoryItemType.silicate_ore);
                    trades.produced.Add(InventoryItemType.silicon);
                    trades.produced.Add(InventoryItemType.graphite);
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    EconomyLogic consumptionLogic = consumption;
                    EconomyLogic crewLogic = crewProduction;
                    EconomyLogic silLogic = silicon;
                    EconomyLogic graLogic = graphite;
                    EconomyLogic tradeLogic = trades;

                    // The two lines share only parts, at 0.000025 each, or 0.00005 combined.
                    this.logic = new EconomyLogic[5] {
                        crewLogic,
                        silLogic,
                        graLogic,
                        tradeLogic,
                        consumptionLogic,
                    };

                    EconomyData crewData = crewProduction;
                    EconomyData silData = silicon;
                    EconomyData graData = graphite;
                    EconomyData tradeData = trades;
                    EconomyData consumeData = consumption;
                    this.data = new EconomyData[5] {
                        crewData,
                        silData,
                        graData,
                        tradeData,
                        consumeData,
                    };

                    this.config = new EconomyStationBuilder[1] { crewProduction };

                    this.sales = new EconomySales[1] { trades };

                }
                break;
                case EconomicStationType.goo_factory:
                {
                    // The goo factory stocks five inputs plus parts and snacks, and holds far more
                    // goo than any other type.
                    storage[InventoryItemType.snacks] = RANDOM.Next(500)+2000;
                    capacity[InventoryItemType.snacks] = 6000;

                    storage[InventoryItemType.assorted_parts] = RANDOM.Next(200)+200;
                    capacity[InventoryItemType.assorted_parts] = 800;
                    storage[InventoryItemType.electronic_components] = RANDOM.Next(4000);
                    capacity[InventoryItemType.electronic_components] = 6000;
                    storage[InventoryItemType.carbon_nanotubes] = RANDOM.Next(4000);
                    capacity[InventoryItemType.carbon_nanotubes] = 6000;
                    storage[InventoryItemType.graphene_sheets] = RANDOM.Next(4000);
                    capacity[InventoryItemType.graphene_sheets] = 6000;
                    storage[InventoryItemType.titanium_alloy] = RANDOM.Next(4000);
                    capacity[InventoryItemType.titanium_alloy] = 6000;
                    storage[InventoryItemType.rhodium_ore] = RANDOM.Next(4000);
                    capacity[InventoryItemType.rhodium_ore] = 6000;

                    // This is the one type whose goo stock and capacity are scaled up (up to 39999
                    // of 100000), because goo is its product.
                    storage[InventoryItemType.grey_goo] = RANDOM.Next(40000);
                    capacity[InventoryItemType.grey_goo] = 100000;

                    // No consumption step is built for this type, so its goo is never drained by a
                    // consumer. `logic` and `data` hold three entries each.
                    EconomyLogic crewLogic = null;

                    EconCrewProductionMult crewProduction = new EconCrewProductionMult();
                    crewProduction.crewNeeded = 5;
                    crewProduction.crewCount = 5;

                    // Goo is set at 0.25 out against 0.065 of inputs in total (0.015 + 0.01 + 0.01
                    // + 0.015 + 0.015). Unlike every other producer here, it has no assorted parts
                    // rate.
                    EconProduceItem produceItem = new EconProduceItem();
                    produceItem.production[InventoryItemType.grey_goo] = 0.25f;
                    produceItem.consumption[InventoryItemType.electronic_components] = 0.015f;
                    produceItem.consumption[InventoryItemType.carbon_nanotubes] = 0.01f;
                    produceItem.consumption[InventoryItemType.graphene_sheets] = 0.01f;
                    produceItem.consumption[InventoryItemType.titanium_alloy] = 0.015f;
                    produceItem.consumption[InventoryItemType.rhodium_ore] = 0.015f;

                    // crewLogic was declared null above. It must be assigned before this.logic is
                    // built below, or update would call a null step.
                    crewLogic = crewProduction;

                    EconTradeGoods trades = new EconTradeGoods();
                    // The five critical inputs and snacks are bought. Assorted parts are not among
                    // them.
                    trades.purchased = new InventoryItemType[] {
                        InventoryItemType.snacks,
                        InventoryItemType.carbon_nanotubes,
                        InventoryItemType.graphene_sheets,
                        InventoryItemType.titanium_alloy,
                        InventoryItemType.electronic_components,
                        InventoryItemType.rhodium_ore,
                    };
                    // Goo is the only good sold, and it is not bought back.
                    trades.sold = new InventoryItemType[] {
                        InventoryItemType.grey_goo,
                    };
                    trades.critical.Add(InventoryItemType.electronic_components);
                    trades.critical.Add(InventoryItemType.carbon_nanotubes);
                    trades.critical.Add(InventoryItemType.graphene_sheets);
                    trades.critical.Add(InventoryItemType.titanium_alloy);
                    trades.critical.Add(InventoryItemType.rhodium_ore);
                    trades.produced.Add(InventoryItemType.grey_goo);
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    EconomyLogic produceLogic = produceItem;
                    EconomyLogic tradeLogic = trades;

                    // Production runs before trade, so goo made in a tick can be sold in that
                    // tick. This type has no consumption step and no exotic matter step.
                    this.logic = new EconomyLogic[3] {
                        crewLogic,
                        produceLogic,
                        tradeLogic,
                    };

                    EconomyData crewData = crewProduction;
                    EconomyData produceData = produceItem;
                    EconomyData tradeData = trades;
                    // Three saved steps: crew, produce, trade.
                    this.data = new EconomyData[3] {
                        crewData,
                        produceData,
                        tradeData,
                    };

                    this.config = new EconomyStationBuilder[1] { crewProduction };

                    this.sales = new EconomySales[1] { trades };

                }
                break;
                case EconomicStationType.parts_factory:
                {
                    storage[InventoryItemType.snacks] = RANDOM.Next(500)+2000;
                    capacity[InventoryItemType.snacks] = 6000;

                    storage[InventoryItemType.assorted_parts] = RANDOM.Next(200)+200;
                    capacity[InventoryItemType.assorted_parts] = 800;
                    // Structural components have the small 800 limit that assorted parts have,
                    // because both are this station's outputs.
                    storage[InventoryItemType.structural_components] = RANDOM.Next(200)+200;
                    capacity[InventoryItemType.structural_components] = 800;

                    // The four inputs (silicon, iron ingots, steel ingots and titanium alloy) each
                    // start at 0 to 3999 out of 6000.
                    storage[InventoryItemType.iron_ingots] = RANDOM.Next(4000);
                    capacity[InventoryItemType.iron_ingots] = 6000;
                    storage[InventoryItemType.silicon] = RANDOM.Next(4000);
                    capacity[InventoryItemType.silicon] = 6000;

                    storage[InventoryItemType.steel_ingots] = RANDOM.Next(4000);
                    capacity[InventoryItemType.steel_ingots] = 6000;
                    storage[InventoryItemType.titanium_alloy] = RANDOM.Next(4000);
                    capacity[InventoryItemType.titanium_alloy] = 6000;

                    storage[InventoryItemType.grey_goo] = RANDOM.Next(9000);
                    capacity[InventoryItemType.grey_goo] = 10000;

                    EconConsumeItem consumption = new EconConsumeItem();
                    consumption.consumption[InventoryItemType.grey_goo] = 0.0005f;

                    EconCrewProductionMult crewProduction = new EconCrewProductionMult();
                    crewProduction.crewNeeded = 5;
                    crewProduction.crewCount = 5;

                    // Parts are set at 0.025 out from 0.015 silicon and 0.01 iron ingots. Neither
                    // line here consumes parts.
                    EconProduceItem assortedParts = new EconProduceItem();
                    assortedParts.production[InventoryItemType.assorted_parts] = 0.025f;
                    assortedParts.consumption[InventoryItemType.silicon] = 0.015f;
                    assortedParts.consumption[InventoryItemType.iron_ingots] = 0.01f;

                    EconProduceItem structuralComponents = new EconProduceItem();
                    // Structural components are set at 0.025 out from 0.01 steel and 0.015
                    // titanium alloy, the same total input as the parts line.
                    structuralComponents.production[InventoryItemType.structural_components] = 0.025f;
                    structuralComponents.consumption[InventoryItemType.steel_ingots] = 0.01f;
                    structuralComponents.consumption[InventoryItemType.titanium_alloy] = 0.015f;

                    EconTradeGoods trades = new EconTradeGoods();
                    // Parts are not bought here, because this station makes them.
                    trades.purchased = new InventoryItemType[] {
                        InventoryItemType.snacks,
                        InventoryItemType.iron_ingots,
                        InventoryItemType.steel_ingots,
                        InventoryItemType.titanium_alloy,
                        InventoryItemType.silicon,
                        InventoryItemType.grey_goo,
                    };
                    trades.sold = new InventoryItemType[] {
                        InventoryItemType.assorted_parts,
                        InventoryItemType.structural_components,
                        InventoryItemType.grey_goo,
                    };
                    // Parts are not marked critical here. The goo factory is the only other
                    // producer that leaves them out.
                    trades.critical.Add(InventoryItemType.iron_ingots);
                    trades.critical.Add(InventoryItemType.silicon);
                    trades.critical.Add(InventoryItemType.steel_ingots);
                    trades.critical.Add(InventoryItemType.titanium_alloy);
                    trades.produced.Add(InventoryItemType.assorted_parts);
                    trades.produced.Add(InventoryItemType.structural_components);
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    EconomyLogic consumptionLogic = consumption;
                    EconomyLogic crewLogic = crewProduction;
                    EconomyLogic partsLogic = assortedParts;
                    EconomyLogic compLogic = structuralComponents;
                    EconomyLogic tradeLogic = trades;

                    // Parts run before structural components, and both run before trade.
                    this.logic = new EconomyLogic[5] {
                        crewLogic,
                        partsLogic,
                        compLogic,
                        tradeLogic,
                        consumptionLogic,
                    };

                    EconomyData crewData = crewProduction;
                    EconomyData partsData = assortedParts;
                    EconomyData compData = structuralComponents;
                    EconomyData tradeData = trades;
                    EconomyData consumeData = consumption;
                    this.data = new EconomyData[5] {
                        crewData,
                        partsData,
                        compData,
                        tradeData,
                        consumeData,
                    };

                    this.config = new EconomyStationBuilder[1] { crewProduction };

                    this.sales = new EconomySales[1] { trades };

                }
                break;
                case EconomicStationType.materials_lab:
                {
                    // The lab stocks graphite as its single main input, beside its two outputs.
                    storage[InventoryItemType.snacks] = RANDOM.Next(500)+2000;
                    capacity[InventoryItemType.snacks] = 6000;

                    storage[InventoryItemType.assorted_parts] = RANDOM.Next(200)+200;
                    capacity[InventoryItemType.assorted_parts] = 800;
                    storage[InventoryItemType.carbon_nanotubes] = RANDOM.Next(4000);
                    capacity[InventoryItemType.carbon_nanotubes] = 6000;
                    storage[InventoryItemType.graphene_sheets] = RANDOM.Next(4000);
                    capacity[InventoryItemType.graphene_sheets] = 6000;
                    storage[InventoryItemType.graphite] = RANDOM.Next(4000);
                    capacity[InventoryItemType.graphite] = 6000;

                    storage[InventoryItemType.grey_goo] = RANDOM.Next(9000);
                    capacity[InventoryItemType.grey_goo] = 10000;

                    EconConsumeItem consumption = new EconConsumeItem();
                    consumption.consumption[InventoryItemType.grey_goo] = 0.0005f;

                    EconCrewProductionMult crewProduction = new EconCrewProductionMult();
                    crewProduction.crewNeeded = 5;
                    crewProduction.crewCount = 5;

                    EconProduceItem carbonNanotubes = new EconProduceItem();
                    // Nanotubes are set at 0.005 out from 0.01 graphite.
                    carbonNanotubes.production[InventoryItemType.carbon_nanotubes] = 0.005f;
                    carbonNanotubes.consumption[InventoryItemType.graphite] = 0.01f;
                    carbonNanotubes.consumption[InventoryItemType.assorted_parts] = 0.000025f;

                    EconProduceItem grapheneSheets = new EconProduceItem();
                    // Graphene sheets are set at 0.025 from the same 0.01 graphite, five times the
                    // nanotube output. The two lines draw 0.02 graphite between them.
                    grapheneSheets.production[InventoryItemType.graphene_sheets] = 0.025f;
                    grapheneSheets.consumption[InventoryItemType.graphite] = 0.01f;
                    grapheneSheets.consumption[InventoryItemType.assorted_parts] = 0.000025f;

                    EconTradeGoods trades = new EconTradeGoods();
                    trades.purchased = new InventoryItemType[] {
                        InventoryItemType.snacks,
                        InventoryItemType.graphite,
                        InventoryItemType.assorted_parts,
                        InventoryItemType.grey_goo,
                    };
                    trades.sold = new InventoryItemType[] {
                        InventoryItemType.carbon_nanotubes,
                        InventoryItemType.graphene_sheets,
                        InventoryItemType.grey_goo,
                    };
                    trades.critical.Add(InventoryItemType.graphite);
                    trades.critical.Add(InventoryItemType.assorted_parts);
                    trades.produced.Add(InventoryItemType.carbon_nanotubes);
                    trades.produced.Add(InventoryItemType.graphene_sheets);
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    EconomyLogic consumptionLogic = consumption;
                    EconomyLogic crewLogic = crewProduction;
                    EconomyLogic nanoLogic = carbonNanotubes;
                    EconomyLogic grapheneLogic = grapheneSheets;
                    EconomyLogic tradeLogic = trades;

                    // Nanotubes run before graphene, so each tick the nanotube line reaches the
                    // shared graphite first.
                    this.logic = new EconomyLogic[5] {
                        crewLogic,
                        nanoLogic,
                        grapheneLogic,
                        tradeLogic,
                        consumptionLogic,
                    };

                    EconomyData crewData = crewProduction;
                    EconomyData nanoData = carbonNanotubes;
                    EconomyData grapheneData = grapheneSheets;
                    EconomyData tradeData = trades;
                    EconomyData consumeData = consumption;
                    this.data = new EconomyData[5] {
                        crewData,
                        nanoData,
                        grapheneData,
                        tradeData,
                        consumeData,
                    };

                    this.config = new EconomyStationBuilder[1] { crewProduction };

                    this.sales = new EconomySales[1] { trades };

                }
                break;
                case EconomicStationType.materials_factory:
                {
                    // The materials factory stocks its four inputs and its two plating outputs.
                    storage[InventoryItemType.snacks] = RANDOM.Next(500)+2000;
                    capacity[InventoryItemType.snacks] = 6000;

                    storage[InventoryItemType.assorted_parts] = RANDOM.Next(200)+200;
                    capacity[InventoryItemType.assorted_parts] = 800;
                    storage[InventoryItemType.carbon_nanotubes] = RANDOM.Next(4000);
                    capacity[InventoryItemType.carbon_nanotubes] = 6000;
                    storage[InventoryItemType.graphene_sheets] = RANDOM.Next(4000);
                    capacity[InventoryItemType.graphene_sheets] = 6000;

                    storage[InventoryItemType.silicon] = RANDOM.Next(4000);
                    capacity[InventoryItemType.silicon] = 6000;
                    storage[InventoryItemType.steel_ingots] = RANDOM.Next(4000);
                    capacity[InventoryItemType.steel_ingots] = 6000;

                    storage[InventoryItemType.thermal_plating] = RANDOM.Next(4000);
                    capacity[InventoryItemType.thermal_plating] = 6000;
                    storage[InventoryItemType.armor_plating] = RANDOM.Next(4000);
                    capacity[InventoryItemType.armor_plating] = 6000;

                    storage[InventoryItemType.grey_goo] = RANDOM.Next(9000);
                    capacity[InventoryItemType.grey_goo] = 10000;

                    EconConsumeItem consumption = new EconConsumeItem();
                    consumption.consumption[InventoryItemType.grey_goo] = 0.0005f;

                    EconCrewProductionMult crewProduction = new EconCrewProductionMult();
                    crewProduction.crewNeeded = 5;
                    crewProduction.crewCount = 5;

                    EconProduceItem thermalPlating = new EconProduceItem();
                    // Thermal plating is set at 0.01 out from 0.01 nanotubes and 0.01 silicon.
                    thermalPlating.production[InventoryItemType.thermal_plating] = 0.010f;
                    thermalPlating.consumption[InventoryItemType.carbon_nanotubes] = 0.01f;
                    thermalPlating.consumption[InventoryItemType.silicon] = 0.01f;
                    thermalPlating.consumption[InventoryItemType.assorted_parts] = 0.000025f;

                    EconProduceItem armorPlating = new EconProduceItem();
                    // Armor plating is set at 0.01 out from 0.01 graphene and 0.01 steel. The two
                    // lines share only parts.
                    armorPlating.production[InventoryItemType.armor_plating] = 0.010f;
                    armorPlating.consumption[InventoryItemType.graphene_sheets] = 0.01f;
                    armorPlating.consumption[InventoryItemType.steel_ingots] = 0.01f;
                    armorPlating.consumption[InventoryItemType.assorted_parts] = 0.000025f;

                    EconTradeGoods trades = new EconTradeGoods();
                    // Seven goods are bought: the four inputs, parts, snacks and goo.
                    trades.purchased = new InventoryItemType[] {
                        InventoryItemType.snacks,
                        InventoryItemType.assorted_parts,
                        InventoryItemType.steel_ingots,
                        InventoryItemType.silicon,
                        InventoryItemType.carbon_nanotubes,
                        InventoryItemType.graphene_sheets,
                        InventoryItemType.grey_goo,
                    };
                    trades.sold = new InventoryItemType[] {
                        InventoryItemType.thermal_plating,
                        InventoryItemType.armor_plating,
                        InventoryItemType.grey_goo,
                    };
                    trades.critical.Add(InventoryItemType.carbon_nanotubes);
                    trades.critical.Add(InventoryItemType.graphene_sheets);
                    trades.critical.Add(InventoryItemType.silicon);
                    trades.critical.Add(InventoryItemType.steel_ingots);
                    trades.critical.Add(InventoryItemType.assorted_parts);
                    trades.produced.Add(InventoryItemType.thermal_plating);
                    trades.produced.Add(InventoryItemType.armor_plating);
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    EconomyLogic consumptionLogic = consumption;
                    EconomyLogic crewLogic = crewProduction;
                    EconomyLogic thermLogic = thermalPlating;
                    EconomyLogic armorLogic = armorPlating;
                    EconomyLogic tradeLogic = trades;

                    this.logic = new EconomyLogic[5] {
                        crewLogic,
                        thermLogic,
                        armorLogic,
                        tradeLogic,
                        consumptionLogic,
                    };

                    EconomyData crewData = crewProduction;
                    EconomyData thermData = thermalPlating;
                    EconomyData armorData = armorPlating;
                    EconomyData tradeData = trades;
                    EconomyData consumeData = consumption;
                    this.data = new EconomyData[5] {
                        crewData,
                        thermData,
                        armorData,
                        tradeData,
                        consumeData,
                    };

                    this.config = new EconomyStationBuilder[1] { crewProduction };

                    this.sales = new EconomySales[1] { trades };

                }
                break;
                // Both types keep empty stock and null pipelines.
                case EconomicStationType.factory:
                case EconomicStationType.habitat:
                break;
                case EconomicStationType.electronics_lab:
                {
                    // The electronics lab stocks gold wire, iron ingots and silicon as inputs, and
                    // electronic components and field coils as outputs.
                    storage[InventoryItemType.snacks] = RANDOM.Next(500)+2000;
                    capacity[InventoryItemType.snacks] = 6000;

                    storage[InventoryItemType.assorted_parts] = RANDOM.Next(200)+200;
                    capacity[InventoryItemType.assorted_parts] = 800;
                    storage[InventoryItemType.gold_wire] = RANDOM.Next(4000);
                    capacity[InventoryItemType.gold_wire] = 6000;
                    storage[InventoryItemType.iron_ingots] = RANDOM.Next(4000);
                    capacity[InventoryItemType.iron_ingots] = 6000;

                    storage[InventoryItemType.silicon] = RANDOM.Next(4000);
                    capacity[InventoryItemType.silicon] = 6000;
                    storage[InventoryItemType.electronic_components] = RANDOM.Next(4000);
                    capacity[InventoryItemType.electronic_components] = 6000;

                    storage[InventoryItemType.field_coils] = RANDOM.Next(4000);
                    capacity[InventoryItemType.field_coils] = 6000;

                    storage[InventoryItemType.grey_goo] = RANDOM.Next(9000);
                    capacity[InventoryItemType.grey_goo] = 10000;

                    EconConsumeItem consumption = new EconConsumeItem();
                    consumption.consumption[InventoryItemType.grey_goo] = 0.0005f;

                    EconCrewProductionMult crewProduction = new EconCrewProductionMult();
                    crewProduction.crewNeeded = 5;
                    crewProduction.crewCount = 5;

                    EconProduceItem electronicComps = new EconProduceItem();
                    // Components are set at 0.015 out from 0.01 gold wire and 0.015 silicon.
                    electronicComps.production[InventoryItemType.electronic_components] = 0.015f;
                    electronicComps.consumption[InventoryItemType.gold_wire] = 0.01f;
                    electronicComps.consumption[InventoryItemType.silicon] = 0.015f;
                    electronicComps.consumption[InventoryItemType.assorted_parts] = 0.000025f;

                    EconProduceItem fieldCoils = new EconProduceItem();
                    // Coils are set at 0.01 out from 0.01 gold wire and 0.01 iron ingots. Both
                    // lines draw gold wire, 0.02 combined, and components run first in logic.
                    fieldCoils.production[InventoryItemType.field_coils] = 0.01f;
                    fieldCoils.consumption[InventoryItemType.gold_wire] = 0.01f;
                    fieldCoils.consumption[InventoryItemType.iron_ingots] = 0.01f;
                    fieldCoils.consumption[InventoryItemType.assorted_parts] = 0.000025f;

                    EconTradeGoods trades = new EconTradeGoods();
                    trades.purchased = new InventoryItemType[] {
                        InventoryItemType.snacks,
                        InventoryItemType.assorted_parts,
                        InventoryItemType.iron_ingots,
                        InventoryItemType.silicon,
                        InventoryItemType.gold_wire,
                        InventoryItemType.grey_goo,
                    };
                    trades.sold = new InventoryItemType[] {
                        InventoryItemType.electronic_components,
                        InventoryItemType.field_coils,
                        InventoryItemType.grey_goo,
                    };
                    trades.critical.Add(InventoryItemType.iron_ingots);
                    trades.critical.Add(InventoryItemType.gold_wire);
                    trades.critical.Add(InventoryItemType.silicon);
                    trades.critical.Add(InventoryItemType.assorted_parts);
                    trades.produced.Add(InventoryItemType.electronic_components);
                    trades.produced.Add(InventoryItemType.field_coils);
                    foreach (InventoryItemType it in trades.purchased)
                        this.offerPrices[it] = ITEMBAG.defaultValues[it];
                    foreach (InventoryItemType it in trades.sold)
                        this.salesPrices[it] = ITEMBAG.defaultValues[it];

                    EconomyLogic consumptionLogic = consumption;
                    EconomyLogic crewLogic = crewProduction;
                    EconomyLogic elecLogic = electronicComps;
                    EconomyLogic coilLogic = fieldCoils;
                    EconomyLogic tradeLogic = trades;

                    this.logic = new EconomyLogic[5] {
                        crewLogic,
                        elecLogic,
                        coilLogic,
                        tradeLogic,
                        consumptionLogic,
                    };

                    EconomyData crewData = crewProduction;
                    EconomyData elecData = electronicComps;
                    EconomyData coilData = fieldCoils;
                    EconomyData tradeData = trades;
                    EconomyData consumeData = consumption;
                    this.data = new EconomyData[5] {
                        crewData,
                        elecData,
                        coilData,
                        tradeData,
                        consumeData,
                    };

                    this.config = new EconomyStationBuilder[1] { crewProduction };

                    this.sales = new EconomySales[1] { trades };

                }
                break;
            }
        }
        /// <summary>
        /// Returns the cached shop for a loot table, or rolls a new one. The timer is reset to 900
        /// only when it has run out, so re-rolls within one window do not extend it.
        /// </summary>
        public Storage getShopStorage(LootTableType type, int quantity)
        {
            // The timer is reset even when the result comes from the cache. A first call with
            // timer 0 sets 900, and update counts it down only because shops is non-null from this
            // call on.
            if (shopTimer <= 0)
            {
                shopTimer = 900;
            }
            if (shops == null)
                shops = new Dictionary<LootTableType,Storage>();
            // Without a game, the cache is reused regardless of phase. With a game, it is only
            // reused while the phase matches. `quantity` only affects a newly rolled shop, not a
            // cached one.
            if (PLAYER.currentGame == null || PLAYER.currentGame.phase == shopPhase)
            {
                // A hit returns the same Storage object each time, so changes a caller makes to it
                // persist until the cache is dropped.
                if (shops.ContainsKey(type))
                    return shops[type];
            }
            if (PLAYER.currentGame != null)
            {
                // The phase is recorded before rolling. Any table rolled in the old phase is
                // replaced on its next request.
                shopPhase = PLAYER.currentGame.phase;
                // Each roll makes a new Storage and replaces the cached entry. A caller still
                // holding the previous object keeps its old contents.
                Storage storage = new Storage(24,6,4);
                PLAYER.currentGame.getShopLoot(quantity, storage, type);
                shops[type] = storage;
                return storage;
            }
            else
            {
                // Without a game, loot comes straight from the static loot tables rather than
                // through the game.
                Storage storage = new Storage(24,6,4);
                // Without a game, the reuse test above always passes, so this branch runs only on
                // a cache miss. shopPhase is left unchanged here.
                LOOTBAG.getLoot(quantity, storage, LOOTBAG.lootTables[type]);
                shops[type] = storage;
                return storage;
            }
        }

        /// <summary>
        /// Lets each sales step add its goods and prices into the caller's dictionaries. Does
        /// nothing if the type set no sales.
        /// </summary>
        public void listWares(Dictionary<InventoryItem, int> inventory, Dictionary<InventoryItem, float> price)
        {
            // Every type that sets sales has exactly one entry, its trade step, so this delegates
            // to that step once.
            if (sales != null)
                foreach (var s in sales)
                    s.listWares(this, inventory, price);
        }

        /// <summary>
        /// Collects buy offers from each sales step into the caller's collections. Does nothing if
        /// the type set no sales.
        /// </summary>
        public void listOffers(Dictionary<InventoryItemType, float> storageSpace, Dictionary<InventoryItemType, float> offerPrice, List<InventoryItemType> tradedItemTypes)
        {
            // The caller's three collections are passed through unchanged. The sales step decides
            // what goes into them.
            if (sales != null)
                foreach (var s in sales)
                    s.listOffers(this, storageSpace, offerPrice, tradedItemTypes);
        }

        /// <summary>
        /// Runs one-time setup steps against the given cosm. Does nothing if `config` is null.
        /// </summary>
        public void configure(MicroCosm cosm)
        {
            // For every crewed type, config holds just the crew step. Pirates' cove sets no
            // config, so this does nothing for it.
            if (config != null)
                foreach (EconomyStationBuilder s in this.config)
                    s.configure(this, cosm);
        }

        /// <summary>
        /// Ticks the shop timer and then each logic step in array order.
        /// </summary>
        public void update(float elapsed)
        {
            if (shops != null)
            {
                // Worked example: timer 5 and elapsed 10 leave the timer at -5, which clears the
                // cache. The next getShopStorage call replaces that negative value with 900.
                shopTimer -= elapsed;
                // Expiry drops every cached shop at once. The next `getShopStorage` call resets
                // the timer to 900 and rolls again.
                if (shopTimer <= 0)
                    shops = null;
            }
            // Types that return early, or that break without any setup, leave logic null. For
            // them, update only ticks the shop timer.
            if (logic != null)
            foreach (EconomyLogic s in this.logic)
            {
                // Each step gets this node and the same elapsed, so a step sees the stock changes
                // made earlier in this tick by the steps before it.
                s.update(this, elapsed);
            }
        }

        /// <summary>
        /// Writes position, grid, shops, prices, stock, capacity, then each data step. `id` and
        /// `type` are not written, so the reader must already be built with the same type.
        /// </summary>
        public void writeData(System.IO.BinaryWriter w)
        {
            // The header is two floats and two ints, 16 bytes, followed by the one-byte shop flag.
            w.Write(position.X);
            w.Write(position.Y);
            w.Write(grid.X);
            w.Write(grid.Y);

            // A presence flag precedes the shop block, so a null cache costs one byte.
            w.Write(shops != null);
            if (shops != null)
            {
                // Timer, phase and count are written only when a cache exists, so readData must
                // check the flag before reading them.
                w.Write(shopTimer);
                w.Write(shopPhase);
                w.Write(shops.Count);
                foreach (LootTableType lt in shops.Keys)
                {
                    // Enum keys are stored as UInt32 and read back by cast, so changing enum
                    // values changes the meaning of saved keys.
                    w.Write((UInt32)lt);
                    // Each Storage writes itself, and readData rebuilds it with new Storage(r), so
                    // both must agree on the format.
                    shops[lt].writeData(w);
                }
            }

            // Each price entry is a UInt32 key and a float, 8 bytes. A fresh pirates' cove writes
            // 4 bytes for its empty salesPrices and 4 + 3 × 8 = 28 bytes for offerPrices.
            w.Write(salesPrices.Count);
            foreach (var k in salesPrices.Keys)
            {
                w.Write((UInt32)k);
                w.Write(salesPrices[k]);
            }
            w.Write(offerPrices.Count);
            foreach (var k in offerPrices.Keys)
            {
                w.Write((UInt32)k);
                w.Write(offerPrices[k]);
            }

            w.Write(storage.Keys.Count);
            foreach (var k in storage.Keys)
            {
                w.Write((UInt32)k);
                // Stock values are written as floats, so the fractional amounts left by per-tick
                // consumption survive the save.
                w.Write(storage[k]);
            }
            w.Write(capacity.Keys.Count);
            foreach (var k in capacity.Keys)
            {
                w.Write((UInt32)k);
                // Capacities are written as Int32, unlike the float stock above, and readData
                // reads them back with ReadInt32.
                w.Write(capacity[k]);
            }

            // There is no count before this block. The reader relies on its own `data.Length`, so
            // a type whose data array changes size cannot read older files.
            if (data != null)
            for (int i = 0; i < data.Length; i++)
            {
                // Each step writes its own bytes in data order. An EconConsumeItem with two rates
                // writes 4 + 2 × 8 = 20 bytes.
                data[i].writeData(w);
            }
        }

        /// <summary>
        /// Mirrors `writeData` field by field. Call it on a node built with the saved type, so that
        /// `data` has the same steps in the same order.
        /// </summary>
        public void readData(System.IO.BinaryReader r)
        {
            // Reads in exactly the order writeData wrote: floats for position, then Int32 values
            // for grid.
            position.X = r.ReadSingle();
            position.Y = r.ReadSingle();
            grid.X = r.ReadInt32();
            grid.Y = r.ReadInt32();

            // When the file has no shops, the current cache and timer are left as they are.
            bool hasShops = r.ReadBoolean();
            if (hasShops)
            {
                // The cache is replaced by a new dictionary, so tables held before loading but
                // absent from the file are gone.
                this.shops = new Dictionary<LootTableType,Storage>();
                shopTimer = r.ReadSingle();
                shopPhase = r.ReadInt32();
                // c tables follow, each a UInt32 key and then one Storage.
                int c = r.ReadInt32();
                for (int i = 0; i < c; i++)
                {
                    LootTableType k = (LootTableType)r.ReadUInt32();
                    // Storage(r) must consume exactly one shop's bytes, or every later field is
                    // read from the wrong offset.
                    Storage v = new Storage(r);
                    this.shops[k] = v;
                }
            }

            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                InventoryItemType k = (InventoryItemType)r.ReadUInt32();
                float v = r.ReadSingle();
                // Loaded entries overwrite entries with the same key. Keys absent from the file
                // keep their constructor values, including random stock.
                this.salesPrices[k] = v;
            }

            // offerPrices is merged in the same way as salesPrices.
            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                InventoryItemType k = (InventoryItemType)r.ReadUInt32();
                float v = r.ReadSingle();
                this.offerPrices[k] = v;
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                InventoryItemType k = (InventoryItemType)r.ReadUInt32();
                float v = r.ReadSingle();
                // Stock comes back as a float through ReadSingle, matching the float values
                // writeData stored.
                this.storage[k] = v;
            }

            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                InventoryItemType k = (InventoryItemType)r.ReadUInt32();
                // Capacity is read with ReadInt32 to match the int that was written. Reading it as
                // a float would shift all later data.
                int v = r.ReadInt32();
                this.capacity[k] = v;
            }

            if (data != null)
            for (int i = 0; i < data.Length; i++)
            {
                // Each step reads its own state in array order. A node constructed with another
                // type would hand these bytes to the wrong steps.
                data[i].readData(r);
            }
        }
    }
}
