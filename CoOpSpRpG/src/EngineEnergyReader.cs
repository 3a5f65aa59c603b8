using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Reads a ship's reactors and capacitors for the navigation screen's heat and capacity
    /// graphs. The screen calls update; about four times a second the cosm's thread then fills in
    /// the counts in process and raises changed, which the screen clears once it has read them.
    /// In a client session the same fields are filled from the server's gui data instead.
    /// </summary>
    public class EngineEnergyReader : CosmHandle
    {
        public int overheatingCount, hotCount, warmCount, coldCount, numReactors;
        public int emptyCount, mostlyEmptyCount, mostlyFullCount, fullCount;
        public Vector4 heatCatValue, capacitorsCatValue;
        public float capacitorCurrent;
        public float energyPercent;
        public bool changed;
        float timer;
        volatile bool requested = true;

        /// <summary>
        /// A fixed identity, so MicroCosm.addHandle keeps one reader per cosm and hands the
        /// registered one back to a screen that asks again.
        /// </summary>
        public EngineEnergyReader()
        {
            uniqueIdent = 1;
        }

        public void update(float elapsed)
        {
            timer += elapsed;
            if (timer >= 0.25f)
            {
                timer = 0;
                requested = true;
            }
        }

        public override void process(MicroCosm cosm, float elapsed)
        {
            if (!requested)
            {
                return;
            }
            requested = false;
            int overheating = 0, hot = 0, warm = 0, cold = 0;
            foreach (Reactor r in cosm.reactors)
            {
                if (!r.functioning)
                {
                    continue;
                }
                float limit = r.maxTemp > 0 ? r.maxTemp : 1f;
                float level = r.heat / (r.heatCapacity * r.tempHeatCap) / limit;
                if (level > 1f) overheating++;
                else if (level > 0.66f) hot++;
                else if (level > 0.33f) warm++;
                else cold++;
            }
            int empty = 0, mostlyEmpty = 0, mostlyFull = 0, full = 0;
            float stored = 0, capacity = 0;
            foreach (Capacitor c in cosm.capacitors)
            {
                float level = c.capacity > 0 ? c.currentPower / c.capacity : 0f;
                stored += c.currentPower;
                capacity += c.capacity;
                if (level >= 0.99f) full++;
                else if (level >= 0.5f) mostlyFull++;
                else if (level > 0.01f) mostlyEmpty++;
                else empty++;
            }
            float reactorShare = 1f / System.Math.Max(1, overheating + hot + warm + cold);
            float capacitorShare = 1f / System.Math.Max(1, cosm.capacitors.Count);
            overheatingCount = overheating;
            hotCount = hot;
            warmCount = warm;
            coldCount = cold;
            numReactors = cosm.reactors.Count;
            heatCatValue = new Vector4(cold, warm, hot, overheating) * reactorShare;
            emptyCount = empty;
            mostlyEmptyCount = mostlyEmpty;
            mostlyFullCount = mostlyFull;
            fullCount = full;
            capacitorsCatValue = new Vector4(empty, mostlyEmpty, mostlyFull, full) * capacitorShare;
            capacitorCurrent = capacity > 0 ? stored / capacity : 0f;
            energyPercent = capacitorCurrent;
            changed = true;
        }
    }
}
