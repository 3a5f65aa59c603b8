/*
 * Summarizes an array of turrets into one TurretMetric for a given firing arc, and ranks two beam
 * metrics against each other. UpdateFrom makes one pass that counts the turrets able to fire in
 * the arc, tracks their range extremes and sums their EPS both in total and per turret type. It
 * then picks the type with the highest summed EPS, and separately the highest flak type, and
 * copies that type's range and speeds into the Optimal fields. FromTurrets runs UpdateFrom on a
 * fresh value. BeamMetric.Compare orders two beams first by whether they are firing, then by
 * console BeamCost times firing time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG.Actors.Misc
{
  public struct TurretMetric
  {
    public int WeaponCount;
    public int PDCount;
    public int BeamWeaponCount;

    public bool bOptimalWeaponsFound;
    public bool bOptimalPDsFound;

    public float MaximumRange;
    public float FireAll_Range;
    public float Optimal_Range;
    public float OptimalPD_Range;
    public float MaximumPD_Range;

    public float FireAll_EPS;
    public float Optimal_EPS;
    public float OptimalPD_EPS;

    public float FireAll_BulletSpeed;
    public float Optimal_BulletSpeed;
    public float OptimalPD_BulletSpeed;

    public float FireAll_TrackingSpeed;
    public float Optimal_TrackingSpeed;
    public float OptimalPD_TrackingSpeed;

    public void UpdateFrom(Turret[] turrets, int arcIndex)
    {
      // On null or empty input only the counts and found flags are cleared, and every range, EPS
      // and speed field keeps whatever it held before.
      if (turrets == null || turrets.Length == 0)
      {
        this.WeaponCount = 0;
        this.PDCount = 0;
        this.BeamWeaponCount = 0;

        this.bOptimalWeaponsFound = false;
        this.bOptimalPDsFound = false;
        return;
      }

      // Starts at infinity so the first counted turret's range becomes the minimum. It stays
      // infinite only if no turret passes the filter.
      this.FireAll_Range = float.PositiveInfinity;
      this.MaximumRange = 0;
      this.MaximumPD_Range = 0;
      this.WeaponCount = 0;
      this.PDCount = 0;
      this.BeamWeaponCount = 0;
      this.bOptimalWeaponsFound = false;
      this.bOptimalPDsFound = false;
      this.FireAll_EPS = 0;
      this.FireAll_BulletSpeed = 0;
      this.FireAll_TrackingSpeed = 0;

      // Both dictionaries add up EPS per turret type rather than keeping a maximum. The second one
      // holds flak types only.
      Dictionary<TurretType, float> maxEPSByType = new Dictionary<TurretType, float>();
      Dictionary<TurretType, float> maxEPSByType2 = new Dictionary<TurretType, float>();

      Turret turret = null;
      for (int i = 0; i < turrets.Length; ++i)
      {
        float eps;
        turret = turrets[i];
        // Only non-null, visible turrets that cover the full circle or can fire in arcIndex are
        // counted, and every total and average below uses just these.
        if (turret != null && turret.visible && (turret.fullCircle || turret.couldFireInArc(arcIndex)))
        {
          ++this.WeaponCount;
          eps = TURRET_BAG.getEPSCoefficient(turret.type) * turret.shotCost / turret.maxRate;
          if (TURRET_BAG.isFlak.Contains(turret.type))
          {
            ++this.PDCount;
            this.MaximumPD_Range = Math.Max(this.MaximumPD_Range, turret.range);
            if (!maxEPSByType2.ContainsKey(turret.type))
            {
              maxEPSByType2[turret.type] = eps;
            }
            else
            {
              maxEPSByType2[turret.type] += eps;
            }
          }
          // Example: counted ranges of 800 and 1200 give MaximumRange 1200 and FireAll_Range 800.
          this.MaximumRange = Math.Max(this.MaximumRange, turret.range);
          this.FireAll_Range = Math.Min(this.FireAll_Range, turret.range);
          this.FireAll_TrackingSpeed += turret.rotationSpeed;
          if (turret.isBeam)
          {
            ++this.BeamWeaponCount;
          }
          else
          {
            // Beam turrets add to tracking speed but not to bullet speed, so the bullet-speed
            // average below divides by the non-beam count only.
            this.FireAll_BulletSpeed += turret.bulletSpeed;
          }
          this.FireAll_EPS += eps;
          if (!maxEPSByType.ContainsKey(turret.type))
          {
            maxEPSByType[turret.type] = eps;
          }
          else
          {
            maxEPSByType[turret.type] += eps;
          }
        }
      }

      if (float.IsInfinity(this.FireAll_Range))
      {
        this.FireAll_Range = 500;
      }

      if (maxEPSByType.Count > 0)
      {
        float topEPS = maxEPSByType.Values.Max();
        // On a tie in summed EPS, the type the dictionary enumerates first wins.
        TurretType topDPSType = maxEPSByType.FirstOrDefault(x => x.Value == topEPS).Key;

        // This scan matches any non-null turret of the chosen type, without the visibility or arc
        // test. Each match overwrites the fields, so the last such turret in the array supplies
        // range and speeds, and beams report 500000 as bullet speed.
        for (int i = 0; i < turrets.Length; ++i)
        {
          if (turrets[i] != null && turrets[i].type == topDPSType)
          {
            this.bOptimalWeaponsFound = true;
            this.Optimal_Range = turrets[i].range;
            this.Optimal_EPS = topEPS;
            this.Optimal_BulletSpeed = turrets[i].isBeam ? 500000 : turrets[i].bulletSpeed;
            this.Optimal_TrackingSpeed = turrets[i].rotationSpeed;
          }
        }
      }

      if (maxEPSByType2.Count > 0)
      {
        float topEPS = maxEPSByType2.Values.Max();
        TurretType pdType = maxEPSByType2.FirstOrDefault(x => x.Value == topEPS).Key;

        for (int i = 0; i < turrets.Length; ++i)
        {
          if (turrets[i] != null && turrets[i].type == pdType)
          {
            this.bOptimalPDsFound = true;
            this.OptimalPD_Range = turrets[i].range;
            this.OptimalPD_EPS = topEPS;
            this.OptimalPD_BulletSpeed = turrets[i].isBeam ? 500000 : turrets[i].bulletSpeed;
            this.OptimalPD_TrackingSpeed = turrets[i].rotationSpeed;
          }
        }
      }

      // Example: three counted turrets, one of them a beam, with bullet speeds 400 and 600 give
      // (400 + 600) / 2 = 500, while tracking speed divides by all three.
      if (this.WeaponCount - this.BeamWeaponCount > 0)
      {
        this.FireAll_BulletSpeed /= (this.WeaponCount - this.BeamWeaponCount);
      }
      if (this.WeaponCount > 0)
      {
        this.FireAll_TrackingSpeed /= this.WeaponCount;
      }
    }

    public static TurretMetric FromTurrets(Turret[] turrets, int arcIndex)
    {
      // Unlike UpdateFrom's empty path, this starts from a fresh value, so every field is zero,
      // including FireAll_Range, which is not set to 500.
      TurretMetric rval = new TurretMetric();
      if (turrets == null || turrets.Length == 0)
      {
        rval.WeaponCount = 0;
        rval.PDCount = 0;
        rval.BeamWeaponCount = 0;
        return rval;
      }
      rval.UpdateFrom(turrets, arcIndex);
      return rval;
    }
  }

  public struct BeamMetric
  {
    public float CurrentCapacity;
    public float MaxCapacity;
    public float MaxRange;
    public float CurrentFiringTime;

    /// <summary>
    /// Returns 1 when the first beam ranks higher, -1 when lower and 0 when equal, and modifies
    /// neither ref argument. A null console metric ranks below a non-null one only if that other
    /// beam is firing, and two null metrics compare equal.
    /// </summary>
    public static int Compare(ShipConsoleMetric firstCM, ShipConsoleMetric otherCM, ref BeamMetric first, ref BeamMetric other)
    {
      if (firstCM == null)
      {
        if (otherCM != null && other.CurrentFiringTime > 0)
          return -1;
        return 0;
      }
      if (otherCM == null)
      {
        if (firstCM != null && first.CurrentFiringTime > 0)
          return 1;
        return 0;
      }

      // A beam with CurrentFiringTime above zero outranks one that is not firing.
      if (first.CurrentFiringTime > 0 && other.CurrentFiringTime <= 0)
        return 1;
      if (other.CurrentFiringTime > 0 && first.CurrentFiringTime <= 0)
        return -1;

      // When both or neither are firing, rank by BeamCost times firing time. Example: cost 2 and
      // time 3 give 6, which beats cost 1.5 and time 3 at 4.5, so the result is 1.
      float firstCapCost = firstCM.BeamCost * first.CurrentFiringTime;
      float otherCapCost = otherCM.BeamCost * other.CurrentFiringTime;
      if (firstCapCost > otherCapCost)
        return 1;
      if (firstCapCost < otherCapCost)
        return -1;
      return 0;
    }
  }
}
