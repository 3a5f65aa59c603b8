using System;
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;  

namespace CoOpSpRpG
{
/// <summary>
/// Joins other powered modules into a network through attached. guns tracks the powered turret
/// mounts it feeds.
/// </summary>
public class Powered : Module
{
  
    float _capacity; //also possibly the desired value
   public float tempCapacity = 1.0f; 
   /// <summary>
   /// Effective capacity is the base value times tempCapacity, so 10 with 0.5 gives 5. The setter
   /// stores only the base.
   /// </summary>
   public float capacity{
       get{
           return _capacity * tempCapacity;  
       }
       set{
           this._capacity = value; 
       }
   }
   public float currentPower;

   public List<Powered> attached;
     
   public List<PoweredTurretMount> guns;
   
   /// <summary>
   /// used during power distribution
   /// </summary>
   public float needed;

   /// <summary>
   /// stores how much the powered has received in power, if this amount is less than 'needed' during settle up, then it is an incomplete
   /// </summary>
   public float transferred;

   public float rate;

        /// <summary>
        /// this is used to not count a reactor multiple times when a large cluster of modules consists only of reactors. 
        /// </summary>
   public int loopBlocker;  

   /// <summary>
   /// this is the "parent" - where the reactor power came from.  
   /// </summary>
   public Powered parent;

    public Powered(ModTile[] list)
   {
       type = ModuleType.powered;
       tiles = list; 
       foreach(ModTile t in tiles){
           t.owner = this; 
       }
      
       attached = new List<Powered>();
       guns = new List<PoweredTurretMount>();
   }
    public Powered(){
        type = ModuleType.powered;
        attached = new List<Powered>();
        guns = new List<PoweredTurretMount>();
    }
   /// <summary>
   /// Powered and its subclasses join attached, except PowerUser and its subclasses. Each module is
   /// added once.
   /// </summary>
   public override void tryAttach(Module mod)
   {
       if (mod.GetType() == typeof(PoweredTurretMount))
       {
           PoweredTurretMount gun = mod as PoweredTurretMount;
           if (!guns.Contains(gun))
           {
               guns.Add(gun);
           }   
       }
       if (mod.GetType() == typeof(Powered) ||mod.GetType().IsSubclassOf(typeof(Powered))|| mod.GetType() == (typeof(Reactor)))
       {
           if (mod.GetType() != (typeof(PowerUser)))
           {
                if(!mod.GetType().IsSubclassOf(typeof(PowerUser))){
                   Powered pow = mod as Powered;
                   if (!attached.Contains(pow))
                   {
                       attached.Add(pow);
                   }
                }
           }
       }
   }
   public void tryDetach(Module mod)
   {
       if (mod.GetType() == typeof(PoweredTurretMount))
       {
           PoweredTurretMount gun = mod as PoweredTurretMount;
           guns.Remove(gun);
       }
       if (mod.GetType() == typeof(Powered) ||mod.GetType().IsSubclassOf(typeof(Powered))||  (mod.GetType() == (typeof(Reactor)) && mod.GetType() != (typeof(PowerUser)) && !mod.GetType().IsSubclassOf(typeof(PowerUser))))
       {
           Powered pow = mod as Powered;
           attached.Remove(pow);
       }
   }
   public override void update(float elapsed)
   {
   }
   /// <summary>
   /// individual module processing turned off when received full power. 
   /// </summary>
   public virtual void gotPower(){ }
   /// <summary>
   /// Clears the per-distribution state and returns spare capacity, so capacity 10 with
   /// currentPower 3 returns 7. A module that is not functioning offers 0.
   /// </summary>
   public float reset()
   {
       transferred = 0;
       parent = null;
       if (functioning)
           return capacity - currentPower;
       return 0;
   }
}
}
