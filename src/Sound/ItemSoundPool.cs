/*
 * Turns short sound IDs sent by gameplay code into FMOD Studio event paths and plays them through
 * SoundManager. PlaySound compares the ID against a fixed set of string cases. Nearly every case
 * plays a 3D event placed at the given Transform, one plays a 2D event with no position, and
 * unknown IDs only log an error. Two cases also pass an FMOD parameter when the event starts. Only
 * the fire-burn event's returned instance is kept, in a static list shared by every caller.
 * KillAllLoopableInstances stops every kept instance with fade-out and empties the list, and it is
 * the only place here that stops a kept instance.
 */
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace VeldeFen.Highwater.Sound
{
    /// <summary>
    /// Holds no per-object state: every member is static, so callers use ItemSoundPool.PlaySound
    /// directly and the kept-instance list is shared by all callers rather than owned by one
    /// object.
    /// </summary>
    public class ItemSoundPool
    {
        /// <summary>
        /// Name of the FMOD parameter that the HarpoonHit and FishingRodHit cases set to 1.0 when
        /// they start their events; no other case passes a parameter.
        /// </summary>
        private const string HIT_THROW_PARAM = "Hit Throw 2";
        /// <summary>
        /// Each constant below is a full FMOD Studio event path handed unchanged to SoundManager.
        /// Constant names and PlaySound case labels are chosen separately and often differ, so read
        /// the switch to find which ID plays which path.
        /// </summary>
        private const string CROWBAR = "event:/Characters/Rimbaud/Crowbar";
        private const string HARPOON = "event:/Characters/Rimbaud/Harpoon Throw and Pull";
        private const string LAURA_JUMP = "event:/Characters/Laura/Jump";
        private const string LAURA_KICK = "event:/Characters/Laura/Kick";
        private const string TAUNT = "event:/Characters/Nikos/Taunt";
        private const string OAR = "event:/Characters/Nikos/Oar Melee Attack";
        private const string FISHING_ROD = "event:/Characters/Nikos/Fishing Rod";
        private const string CAMERA_INTERRUPT = "event:/Characters/Nikos/Camera Interrupt Attack";
        private const string AK47 = "event:/Combat Sounds/AK47";
        private const string KNIFE_1 = "event:/Combat Sounds/Knife Stab 1";
        private const string SHELF_FALL = "event:/SFX/Props/Shelves/Falling";
        private const string BOTTLE_BREAK = "event:/SFX/Props/Bottle/Break";
        private const string RIFLE_FIRING = "event:/Combat Sounds/Rifle Firing";
        private const string RIFLE_BUTT_MELEE_ATTACK = "event:/Combat Sounds/Rifle Butt Melee Attack";
        private const string KNIFE_2 = "event:/Combat Sounds/Knife Stab 2";
        private const string GUN_UP_DOWN = "event:/Combat Sounds/Gun Up Down";
        /// <summary>
        /// Played by the FallDown case; FallSingle, FallDouble and the two infinite-pit IDs play
        /// different events.
        /// </summary>
        private const string FALL_DAWN = "event:/Combat Sounds/Fall Down";
		private const string DEATHS_1 = "event:/Combat Sounds/Deaths 1" ;
        private const string DEATHS_2 = "event:/Combat Sounds/Deaths 2" ;
        /// <summary>
        /// Played by the CoilGunFire case; the event path names a rail gun, so search by constant
        /// rather than by path when tracing the coil-gun sound.
        /// </summary>
        private const string COIL_GUN = "event:/Combat Sounds/Rail Gun";
        private const string COIL_GUN_MELEE_KNOCK = "event:/Combat Sounds/Coil Gun Melee Knock";
        private const string AUTOMATIC_GUN_FIRING = "event:/Combat Sounds/Automatic Gun Firing";
        private const string AK47_MELEE_KNOCK = "event:/Combat Sounds/AK47 Melee Knock";
        private const string JERRY_CAN_PICKUP = "event:/SFX/Props/Jerrycan/Pick Up Put Down";
        private const string JERRY_CAN_DROP = "event:/SFX/Props/Jerrycan/Pick Up Put Down";
        private const string JERRY_CAN_PICKUP_AND_POUR = "event:/SFX/Props/Jerrycan/Pick Up and Pour";
        private const string WATER_SPLASH_BIG = "event:/SFX/Body in Water/Splash 2" ;
        /// <summary>
        /// Played by the case labelled PickupDoor, not by an ID with shield in its name.
        /// </summary>
        private const string PICKUP_SHIELD = "event:/SFX/Props/Shield/Pick Up Drop";
        private const string PUSH_SHIELD = "event:/SFX/Props/Shield/Push Enemy";
		private const string PROJECTILE_PICKUP = "event:/SFX/Props/Stone/Pick Up";
        private const string PROJECTILE_THROW = "event:/SFX/Props/Stone/Throw";
        private const string PROJECTILE_PICKUP_CAN = "event:/SFX/Props/Can/Pickup";
        private const string PROJECTILE_THROW_CAN = "event:/SFX/Props/Can/Throw";
        /// <summary>
        /// Started by the LightOnFire case, the only case whose returned EventInstance is stored so
        /// KillAllLoopableInstances can stop it later.
        /// </summary>
        private const string LIGHT_UP = "event:/SFX/Props/Fire/Burn";
        private const string BUTCHER_CONTAINER = "event:/SFX/Props/Butcher Tent/Collapse";
        /// <summary>
        /// Played by the ColumnProp case; the ColumnPropTiles case plays the next constant.
        /// </summary>
        private const string BURGER_SIGN = "event:/HWUD0523/SFX/Falling Sign";
        private const string BURGER_SIGN_WOODEN_TILES = "event:/SFX/Props/Burger Sign/Breaks Wood Planks";
        private const string FLAMING_BARREL_THROW = "event:/SFX/Props/Flaming Barrel/Throw";
        private const string FLAMING_BARREL_HIT = "event:/SFX/Props/Flaming Barrel/Hit Enemy";
        private const string TRAIN_HORN = "event:/SFX/Props/Train/Horn";
        private const string TRAIN_MOVING = "event:/SFX/Props/Train/Leaves";
        private const string TRAIN_LIVER = "event:/SFX/Props/Train/Lever";
        private const string CART_RIDE = "event:/SFX/Props/Shopping Cart/Ride";
        private const string CART_PUSH = "event:/SFX/Props/Shopping Cart/Push";
        private const string CART_HIT_PROP = "event:/SFX/Props/Shopping Cart/Hit Prop";
        private const string CART_HIT_ENEMY = "event:/SFX/Props/Shopping Cart/Hit Unit";
        private const string FIST_HIT = "event:/Combat Sounds/Thief Punch";
        private const string MEAT_HOOK = "event:/NPC/Butcher/Butcher Meat Hook";
        private const string HEAD_BUTT = "event:/Characters/George/Headbutt";
        private const string DOG_BITE = "event:/NPC/RobotDog/Attack";
        private const string TREE_FALL = "event:/SFX/Props/Tree/Fall";
        private const string FAN_BLOW = "event:/SFX/Props/Fan/Blow";
        private const string FROG_ATTACK = "event:/Combat Sounds/Frog/Frog Attack";
        private const string FROG_DEATH_SURFACE = "event:/Combat Sounds/Frog/Frog Death Surface";
        private const string FROG_DEATH_WATER = "event:/Combat Sounds/Frog/Frog Death Water";
        private const string FROG_SWIM = "event:/Combat Sounds/Frog/Frog Swim";
        private const string FROG_REACT_TO_DAMAGE = "event:/Combat Sounds/Frog/Frog Take Damage";
        private const string STUN_PLANT_ATTACK = "event:/Combat Sounds/Plant Pollen";
        private const string CARNEVOUR_PLANT_ATTACK = "event:/Combat Sounds/Plant Attack";
        private const string TORNADO_KICK = "event:/Characters/Laura/Tornado Kick";
        private const string SUICIDAL_GUARD_FALL = "event:/Combat Sounds/Suicidal Guard Fall Down";
		private const string WAR_CHANT = "event:/NPC/Viking/WarChant";
        private const string HUNTING_RIFLE = "event:/Characters/Barba/Hunting Rifle Shoot";
        private const string KNIFE_STAB_BARBA = "event:/Characters/Barba/Hunting Knife Stab";
        private const string BARBA_EQUIP_RIFLE = "event:/Characters/Barba/Hunting Rifle Equip";
        private const string RING_AXE_ON_PLAYER = "event:/Combat Sounds/360 Axe Attack/Attack On Player";
        private const string RING_AXE_ON_PROP = "event:/Combat Sounds/360 Axe Attack/Attack On Props";
        private const string SHOT_GUN_FIRE = "event:/Characters/Mila/Shotgun";
        private const string WRENCH_MILLA = "event:/Characters/Mila/Wrench Melee Attack";
        /// <summary>
        /// HarpoonFire plays this, and HarpoonHit plays RIMBAUD_HARPOON_PULL with HIT_THROW_PARAM
        /// set; CrossBowFire plays CROSSBOW_FIRE, a separate event.
        /// </summary>
        private const string RIMBAUD_HARPOON_FIRE = "event:/Characters/Rimbaud/Crossbow Fire";
        private const string RIMBAUD_HARPOON_PULL = "event:/Characters/Rimbaud/Crossbow Enemy Pulled";
        private const string JOSEPHINE_STUN_GUN = "event:/Characters/Josephine/Josephine Gun";
        private const string JOSEPHINE_SWORD = "event:/Characters/Josephine/Arm Sword Attack";
        private const string LADDER_CLIMB_DOWN = "event:/Combat Sounds/Ladder/Climb Down";
        private const string LADDER_CLIMB_UP = "event:/Combat Sounds/Ladder/Climb Up";
        private const string LADDER_CLIMB_DOWN_POSE = "event:/Combat Sounds/Ladder/Down Pose";
        private const string LADDER_CLIMB_DOWN_TO_IDLE = "event:/Combat Sounds/Ladder/Down To Idle";
        private const string EFFECT_BLEEDING = "event:/Combat Sounds/Combat Damage Animations/Bleeding";
        private const string EFFECT_CRIPPLE = "event:/Combat Sounds/Combat Damage Animations/Cripple";
        private const string EFFECT_STUN = "event:/Combat Sounds/Combat Damage Animations/Stun";
        private const string BOOSTER = "event:/Combat Sounds/Booster";
        private const string PICK_UP_BARREL = "event:/SFX/Props/Flaming Barrel/Pick Up";
        private const string PUT_DOWN_BARREL = "event:/SFX/Props/Flaming Barrel/Put Down";
        private const string PULL_OUT_DOOR = "event:/Characters/George/Car Door Rip";
        private const string CAR_DOOR_HIT = "event:/Characters/George/Car Door Hit";
        private const string RAY_GUN_HIT = "event:/NPC/Doctor/Gun";
        private const string PRIEST_HOLY_WATER = "event:/Characters/Priest/Holy Water";
        private const string PRIEST_ANATHEMA = "event:/Characters/Priest/Anathema";
        private const string PRIEST_BLESSING = "event:/Characters/Priest/Blessing";
        private const string PRIEST_BELLY_BUMP = "event:/Characters/Priest/Belly Bump";
        private const string BEAR_ATTACK = "event:/NPC/Animal/Bear/Slash";
        private const string RIOT_GUN_ATTACK = "event:/Combat Sounds/Riot Gun";
        private const string MUSEUM_STATUE_FALL = "event:/SFX/Props/Museum Statue Fall";
        private const string DNA_STATUE_FALL = "event:/SFX/Props/DNA Statue Fall";
        private const string PIG_MAN_360 = "event:/NPC/Pig Monster/360";
        private const string PIG_MAN_BITE = "event:/NPC/Pig Monster/Bite";
        private const string PIG_MAN_IDLE = "event:/NPC/Pig Monster/Idle";
        private const string PIG_MAN_JUMP = "event:/NPC/Pig Monster/Jump";
        private const string PIG_MAN_LAND = "event:/NPC/Pig Monster/Land";
        private const string ROBOT_MELEE = "event:/NPC/Robot/Melee Attack";
        private const string ROBOT_RANGE = "event:/NPC/Robot/Range Attack";
        private const string ROBOT_SPAWN = "event:/NPC/Robot/Spawn";
        private const string RAT_ATTACK = "event:/NPC/Rat/Attack";
        private const string RAT_REACT = "event:/NPC/Rat/Take Damage";
        private const string RAT_JUMP = "event:/NPC/Rat/Jump";
        private const string DRONE_ATTACK = "event:/Combat Sounds/Drone/Gun Attack";
        private const string DRONE_REACT = "event:/Combat Sounds/Drone/Take Damage";
        private const string LIN_ATTACK = "event:/Characters/Lin/Hack On";
        private const string MONADO_ATTACK = "event:/Combat Sounds/Monado";
        private const string SHIV_ATTACK = "event:/Combat Sounds/Shiva";
        private const string STUN_GUN_ATTACK = "event:/Combat Sounds/Stun Gun";
        private const string NAIL_GUN_ATTACK = "event:/Combat Sounds/Nail Gun";
        private const string MINI_GUN_ATTACK = "event:/Combat Sounds/Mini Gun Attack";
        private const string DOG_REACT = "event:/NPC/RobotDog/TakeDamage";
        private const string VENDING_MACHINE_RIP = "event:/Characters/George/Tear Up Vending Machine";
        private const string VENDING_MACHINE_THROW = "event:/Characters/George/Throw Vending Machine";
        private const string VENDING_MACHINE_HIT = "event:/Characters/George/Impact Vending Machine";
        private const string FIRE_EXTINGUISHER_FIRE = "event:/SFX/Fire Extinguisher/Throw";
        private const string FIRE_EXTINGUISHER_HIT = "event:/SFX/Fire Extinguisher/Explosion";
        private const string WATER_EXIT = "event:/SFX/Water/Exit";
        private const string WATER_ENTER = "event:/SFX/Water/Jump";
        private const string CROSSBOW_FIRE = "event:/HWUD0523/SFX/CrossBow";
        /// <summary>
        /// FallDeathRobot and FallDeathHuman choose between these two events, so the caller picks
        /// the variant by which ID it sends.
        /// </summary>
        private const string INFINITE_PIT_FALL_ROBOT = "event:/NPC/Animal/Fall (Infinite Pit)/Dog or Machine";
        private const string INFINITE_PIT_FALL_HUMAN = "event:/NPC/Animal/Fall (Infinite Pit)/Human";
        private const string BURNING_REEL = "event:/SFX/Props/Film/Throw Impact";
        private const string FIRE_EXTINGUISHER_PICKUP = "event:/HWUD0523/SFX/Taking Extinguisher";
        private const string CROTCH_ATTACK = "event:/HWUD0523/SFX/Crotch";
        private const string HATCHET_ATTACK = "event:/Combat Sounds/Hatchet";
        private const string FALL_SINGLE = "event:/HWUD0523/NPC or Player Death Fall/Single";
        private const string FALL_DOUBLE = "event:/HWUD0523/NPC or Player Death Fall/Double";
        /// <summary>
        /// The only event played 2D, by the LibrarianActivated case, so it has no position and does
        /// not use the Transform argument.
        /// </summary>
        private const string LIBRARIAN_ROBOT = "event:/DLC 1/Library Robot";
        private const string FRY_PAN_HIT = "event:/DLC 1/SFX/Combat/Frying Pen/Hit";
        private const string CHARGE_BISON = "event:/DLC 1/SFX/Combat/Horn NPC/Charge";
        private const string BISON_RISE = "event:/DLC 1/Horn NPC DLC/RiseUp";
        private const string SPIN_BISON = "event:/DLC 1/SFX/Combat/Horn NPC/360";
        private const string DIEGO_CHORIZO = "event:/DLC 1/Diego/Chorizo";
        private const string DIEGO_FIRE_BALLS = "event:/DLC 1/Diego/FireBalls";
        private const string DIEGO_HOT_PEPPER = "event:/DLC 1/Diego/HotPepper";

        /// <summary>
        /// Instances started by the LightOnFire case, kept so KillAllLoopableInstances can stop
        /// them. It is static, so it grows across every PlaySound call until that method clears it.
        /// Each LightOnFire call adds one more entry, even when the Transform is the same, so two
        /// calls on one object leave two entries that both get stopped.
        /// </summary>
        private static List<EventInstance> loopableEventInstance = new List<EventInstance>();

        /// <summary>
        /// Plays the event mapped to soundID. In the 3D cases transform goes to
        /// SoundManager.Play3DEvent to place the sound; the 2D case does not use it. Nothing is
        /// returned, so a caller can't stop or change a sound it started, apart from LightOnFire
        /// instances, which KillAllLoopableInstances stops. A null soundID matches no case and
        /// reaches the default branch.
        /// </summary>
        public static void PlaySound(string soundID, Transform transform)
        {
            // A C# string switch, so matching is exact and case-sensitive and labels must be sent
            // as written, e.g. "LadderUP", "PigBit", "DiegoFIreBalls" and "FireExtingusherFire";
            // "LadderUp" would fall to the default branch. Adding a sound takes a constant above
            // and a case here whose label is unique in the switch, since duplicate labels don't
            // compile.
            switch (soundID)
            {
                case "BisonRise":       SoundManager.Play3DEvent(BISON_RISE,transform);break;
                case "DiegoHotPepper":  SoundManager.Play3DEvent(DIEGO_HOT_PEPPER,transform); break;
                case "DiegoFIreBalls":  SoundManager.Play3DEvent(DIEGO_FIRE_BALLS,transform); break;
                case "DiegoChorizo":    SoundManager.Play3DEvent(DIEGO_CHORIZO, transform); break;
                case "Bison360":        SoundManager.Play3DEvent(SPIN_BISON,transform);break;
                case "ChargeBison":     SoundManager.Play3DEvent(CHARGE_BISON,transform);break;
                case "FryPanHit":       SoundManager.Play3DEvent(FRY_PAN_HIT, transform);break;
                // Play2DEvent gets no transform, so this sound has no position whichever object
                // triggers it, and the transform argument is not read for this ID.
                case "LibrarianActivated":  SoundManager.Play2DEvent(LIBRARIAN_ROBOT);break;
                // FallSingle and FallDouble play the HWUD0523 death-fall events; the infinite-pit
                // falls are the separate FallDeathRobot and FallDeathHuman cases.
                case "FallSingle":      SoundManager.Play3DEvent(FALL_SINGLE, transform);break;
                case "FallDouble":      SoundManager.Play3DEvent(FALL_DOUBLE, transform);break;
                case "HatchetAttack":   SoundManager.Play3DEvent(HATCHET_ATTACK, transform);break;
                case "CrotchAttack":    SoundManager.Play3DEvent(CROTCH_ATTACK, transform);break;
                case "FireExtinguisherPickUp": SoundManager.Play3DEvent(FIRE_EXTINGUISHER_PICKUP, transform); break;
                case "BurningReel":     SoundManager.Play3DEvent( BURNING_REEL, transform);break;
                case "FallDeathRobot":  SoundManager.Play3DEvent(INFINITE_PIT_FALL_ROBOT, transform); break;
                case "FallDeathHuman":  SoundManager.Play3DEvent(INFINITE_PIT_FALL_HUMAN, transform); break;
                case "CrossBowFire":    SoundManager.Play3DEvent(CROSSBOW_FIRE, transform); break;
                case "EnterWater":      SoundManager.Play3DEvent(WATER_ENTER, transform); break;
                case "ExitWater":       SoundManager.Play3DEvent(WATER_EXIT, transform); break;
                case "FireExtingusherFire": SoundManager.Play3DEvent(FIRE_EXTINGUISHER_FIRE, transform); break;
                case "FireExtingusherHit": SoundManager.Play3DEvent(FIRE_EXTINGUISHER_HIT, transform); break;
                case "VendingMachineHit":   SoundManager.Play3DEvent(VENDING_MACHINE_HIT, transform);break;
                case "VendingMachineThrow": SoundManager.Play3DEvent(VENDING_MACHINE_THROW, transform); break;
                case "VendingMachineRip":   SoundManager.Play3DEvent(VENDING_MACHINE_RIP, transform);break;
                case "DogReact":            SoundManager.Play3DEvent(DOG_REACT, transform);break;
                case "MiniGunAttack":       SoundManager.Play3DEvent(MINI_GUN_ATTACK, transform);break;
                case "NailGunAttack":       SoundManager.Play3DEvent(NAIL_GUN_ATTACK, transform); break;
                case "StunGunAttack":       SoundManager.Play3DEvent(STUN_GUN_ATTACK, transform);break;
                case "ShivAttack":          SoundManager.Play3DEvent( SHIV_ATTACK, transform);break;
                // The ElectricSword label plays MONADO_ATTACK, so the label and the constant name
                // don't match.
                case "ElectricSword":       SoundManager.Play3DEvent(MONADO_ATTACK, transform);break;
                case "LinHack":             SoundManager.Play3DEvent(LIN_ATTACK, transform);break;
                case "DroneReact":          SoundManager.Play3DEvent(DRONE_REACT, transform);break;
                case "DroneAttack":         SoundManager.Play3DEvent(DRONE_ATTACK, transform);break;
                case "RatJump":             SoundManager.Play3DEvent(RAT_JUMP, transform);break;
                case "RatTakeDamage":       SoundManager.Play3DEvent(RAT_REACT, transform);break;
                case "RatAttack":           SoundManager.Play3DEvent(RAT_ATTACK, transform);break;
                case "RobotMelee":          SoundManager.Play3DEvent(ROBOT_MELEE, transform);break;
                case "RobotRange":          SoundManager.Play3DEvent(ROBOT_RANGE, transform);break;
                case "RobotSpawn":          SoundManager.Play3DEvent(ROBOT_SPAWN, transform);break;
                case "Pig360":              SoundManager.Play3DEvent(PIG_MAN_360, transform);break;
                case "PigBit":              SoundManager.Play3DEvent(PIG_MAN_BITE, transform);break;
                case "PigIdle":             SoundManager.Play3DEvent(PIG_MAN_IDLE, transform);break;
                case "PigJump":             SoundManager.Play3DEvent(PIG_MAN_JUMP, transform);break;
                case "PigLand":             SoundManager.Play3DEvent(PIG_MAN_LAND, transform);break;
                case "DNAStatue":           SoundManager.Play3DEvent(DNA_STATUE_FALL, transform);break;
                case "MuseumStatue":        SoundManager.Play3DEvent(MUSEUM_STATUE_FALL, transform);break;
                case "RiotGunAttack":       SoundManager.Play3DEvent(RIOT_GUN_ATTACK, transform);break;
                case "BearAttack":          SoundManager.Play3DEvent(BEAR_ATTACK, transform);break;
                case "HolyWater":           SoundManager.Play3DEvent(PRIEST_HOLY_WATER, transform);break;
                case "Anathema":            SoundManager.Play3DEvent(PRIEST_ANATHEMA, transform);break;
                case "Blessing":            SoundManager.Play3DEvent(PRIEST_BLESSING, transform);break;
                case "BellyBump":           SoundManager.Play3DEvent(PRIEST_BELLY_BUMP, transform);break;
                case "RayGun":              SoundManager.Play3DEvent(RAY_GUN_HIT, transform);break;
                case "PullDoor":            SoundManager.Play3DEvent(PULL_OUT_DOOR, transform);break;
                case "HitDoor":             SoundManager.Play3DEvent(CAR_DOOR_HIT, transform);break;
                case "PickUpBarrel":        SoundManager.Play3DEvent(PICK_UP_BARREL, transform);break;
                case "PutDownBarrel":       SoundManager.Play3DEvent(PUT_DOWN_BARREL, transform);break;
                case "CoilGunFire":         SoundManager.Play3DEvent(COIL_GUN, transform);break;
                case "EffectStun":          SoundManager.Play3DEvent(EFFECT_STUN, transform);break;
                case "EffectBleeding":      SoundManager.Play3DEvent(EFFECT_BLEEDING, transform);break;
                case "LadderDown":          SoundManager.Play3DEvent(LADDER_CLIMB_DOWN, transform);break;
                case "LadderUP":            SoundManager.Play3DEvent(LADDER_CLIMB_UP, transform);break;
                case "LadderDownPose":      SoundManager.Play3DEvent(LADDER_CLIMB_DOWN_POSE, transform);break;
                case "LadderDownToIdle":    SoundManager.Play3DEvent(LADDER_CLIMB_DOWN_TO_IDLE, transform);break;
                // The 360 attack picks its event by label: 360AttackUnit plays RING_AXE_ON_PLAYER
                // and 360AttackProp plays RING_AXE_ON_PROP, so the caller chooses by target type
                // rather than through an FMOD parameter.
                case "360AttackUnit":       SoundManager.Play3DEvent(RING_AXE_ON_PLAYER, transform);break;
                case "360AttackProp":       SoundManager.Play3DEvent(RING_AXE_ON_PROP, transform);break;
                case "HuntingRifle":        SoundManager.Play3DEvent(HUNTING_RIFLE, transform);break;
                case "ShotgunAttack":       SoundManager.Play3DEvent(SHOT_GUN_FIRE, transform);break;
                case "JosephineSword":      SoundManager.Play3DEvent(JOSEPHINE_SWORD, transform);break;
                case "JosephineGun":        SoundManager.Play3DEvent(JOSEPHINE_STUN_GUN, transform);break;
                    
                case "WrenchHit":           SoundManager.Play3DEvent(WRENCH_MILLA, transform);break;
                case "CrowbarHit":          SoundManager.Play3DEvent(CROWBAR, transform);break;
                    
                case "HarpoonFire":         SoundManager.Play3DEvent(RIMBAUD_HARPOON_FIRE, transform);break;
                // Passes HIT_THROW_PARAM with a value of 1.0 in a one-element FmodParam array.
                // HarpoonFire plays a different event, so this parameter is applied only to the
                // pull event.
                case "HarpoonHit":          SoundManager.Play3DEvent(RIMBAUD_HARPOON_PULL, transform, new FmodParam[] { new FmodParam(HIT_THROW_PARAM, 1.0f) });break;
                    
                case "LauraJump":           SoundManager.Play3DEvent(LAURA_JUMP, transform);break;
                case "LauraKick":           SoundManager.Play3DEvent(LAURA_KICK, transform);break;
                    
                case "Taunt":               SoundManager.Play3DEvent(TAUNT, transform);break;
                case "Oar":                 SoundManager.Play3DEvent(OAR, transform);break;
                case "FishingRodFire":      SoundManager.Play3DEvent(FISHING_ROD, transform);break;
                // Plays the same event as FishingRodFire; the only difference between the two IDs
                // is HIT_THROW_PARAM set to 1.0 at start.
                case "FishingRodHit":       SoundManager.Play3DEvent(FISHING_ROD, transform, new FmodParam[] { new FmodParam(HIT_THROW_PARAM, 1.0f) });break;
                case "CameraInterrupt":     SoundManager.Play3DEvent(CAMERA_INTERRUPT, transform);break;

                // The label matches the constant name here; AK47Melee below plays
                // AK47_MELEE_KNOCK, a separate event.
                case "AK47":                SoundManager.Play3DEvent(AK47, transform);break;
                case "Knife":               SoundManager.Play3DEvent(KNIFE_1, transform);break;
                case "ShelfFall":           SoundManager.Play3DEvent(SHELF_FALL, transform);break;
                case "BottleBreak":         SoundManager.Play3DEvent(BOTTLE_BREAK, transform); break;
                case "AK47Melee":           SoundManager.Play3DEvent( AK47_MELEE_KNOCK, transform);break;
                
                case "FallDown":            SoundManager.Play3DEvent(FALL_DAWN, transform);break;
                    
                case "JerryCanPickup":      SoundManager.Play3DEvent(JERRY_CAN_PICKUP, transform);break;
                case "JerryCanPickupAndPour":SoundManager.Play3DEvent(JERRY_CAN_PICKUP_AND_POUR, transform);break;
                // Plays JERRY_CAN_PICKUP, the same event as JerryCanPickup. JERRY_CAN_DROP holds
                // the same path, so either constant gives the same sound.
                case "JerryCanDrop":        SoundManager.Play3DEvent(JERRY_CAN_PICKUP, transform);break;

                case "WaterSplashBig":      SoundManager.Play3DEvent(WATER_SPLASH_BIG, transform);break;
                
                
                case "PickupDoor":          SoundManager.Play3DEvent(PICKUP_SHIELD, transform);break;
                case "PushShield":          SoundManager.Play3DEvent( PUSH_SHIELD, transform);break;
                    
                // Stone and can projectiles use separate ID pairs, so a caller picks the can
                // events by sending the IDs that end in Can.
                case "PickUpProjectile":    SoundManager.Play3DEvent(PROJECTILE_PICKUP, transform);break;
                case "ThrowProjectile":     SoundManager.Play3DEvent(PROJECTILE_THROW, transform);break;
                    
                case "PickUpProjectileCan": SoundManager.Play3DEvent(PROJECTILE_PICKUP_CAN, transform);break;
                case "ThrowProjectileCan":  SoundManager.Play3DEvent(PROJECTILE_THROW_CAN, transform);break;
                    
                // Unlike every other case, the instance returned by Play3DEvent is added to
                // loopableEventInstance so KillAllLoopableInstances can stop it. The other cases
                // drop the return value, so nothing here can stop them later.
                case "LightOnFire":         loopableEventInstance.Add(SoundManager.Play3DEvent(LIGHT_UP, transform));break;
                    
                case "ButcherCollapses":    SoundManager.Play3DEvent(BUTCHER_CONTAINER, transform);break;
                case "ColumnProp":          SoundManager.Play3DEvent(BURGER_SIGN, transform);break;
                case "ColumnPropTiles":     SoundManager.Play3DEvent(BURGER_SIGN_WOODEN_TILES, transform);break;
                    
                case "ThrowBarrel":         SoundManager.Play3DEvent(FLAMING_BARREL_THROW, transform);break;

                case "BarrelHit":           SoundManager.Play3DEvent(FLAMING_BARREL_HIT, transform);break;

                case "TrainHorn":           SoundManager.Play3DEvent(TRAIN_HORN, transform);break;
                // None of the train or cart instances are stored, so KillAllLoopableInstances does
                // not stop them.
                case "TrainMoving":         SoundManager.Play3DEvent(TRAIN_MOVING, transform);break;
                case "TrainLiver":          SoundManager.Play3DEvent(TRAIN_LIVER, transform);break;
                case "CartPush":            SoundManager.Play3DEvent(CART_PUSH, transform);break;
                case "CartRide":            SoundManager.Play3DEvent(CART_RIDE, transform);break;
                case "CartHitProp":         SoundManager.Play3DEvent(CART_HIT_PROP, transform);break;
                case "CartHitEnemy":        SoundManager.Play3DEvent(CART_HIT_ENEMY, transform);break;

                case "Fist":                SoundManager.Play3DEvent(FIST_HIT, transform);break;

                case "MeatHook":            SoundManager.Play3DEvent(MEAT_HOOK, transform);break;

                case "HeadButt":            SoundManager.Play3DEvent(HEAD_BUTT, transform);break;

                case "DogBite":             SoundManager.Play3DEvent(DOG_BITE, transform);break;

                case "TreeFall":            SoundManager.Play3DEvent(TREE_FALL, transform);break;

                case "FanBlow":             SoundManager.Play3DEvent(FAN_BLOW, transform);break;

                case "FrogAttack":          SoundManager.Play3DEvent(FROG_ATTACK, transform);break;
                case "FrogSwim":            SoundManager.Play3DEvent(FROG_SWIM, transform);break;
                case "FrogDeathWater":      SoundManager.Play3DEvent(FROG_DEATH_WATER, transform);break;
                case "FrogReactToDamage":   SoundManager.Play3DEvent(FROG_REACT_TO_DAMAGE, transform);break;
                case "FrogDeathSurface":    SoundManager.Play3DEvent(FROG_DEATH_SURFACE, transform);break;
                
                case "PolenPlantAttack":    SoundManager.Play3DEvent(STUN_PLANT_ATTACK, transform);break;
                case "PlantAttack":         SoundManager.Play3DEvent(CARNEVOUR_PLANT_ATTACK, transform);break;
                
                case "TornadoKick":         SoundManager.Play3DEvent(TORNADO_KICK, transform);break;
                
                case "SuicidalGuardFall":   SoundManager.Play3DEvent(SUICIDAL_GUARD_FALL, transform);break;
                
                case "WarChant":            SoundManager.Play3DEvent(WAR_CHANT, transform);break;
                
                case "Booster":             SoundManager.Play3DEvent(BOOSTER, transform);break;

                // Unknown or null IDs only log: no sound plays and no exception is thrown, so a
                // mistyped label shows up as this console error rather than a crash. With a null
                // ID the concatenation prints the prefix with nothing after it.
                default: Debug.LogError("NOT FOUND SOUND " +soundID);break;
            }
        }

        /// <summary>
        /// Stops every instance kept by the LightOnFire case and forgets them.
        /// STOP_MODE.ALLOWFADEOUT lets each event play its fade-out instead of cutting it off at
        /// once. On an empty list nothing happens, and a second call in a row finds nothing to
        /// stop.
        /// </summary>
        public static void KillAllLoopableInstances()
        {
            foreach (var instance in loopableEventInstance)        
            {
                instance.stop(STOP_MODE.ALLOWFADEOUT);
            }

            // Cleared after the loop rather than inside it, because removing from a List during
            // foreach throws InvalidOperationException. Clearing also keeps a later call from
            // stopping the same instances again.
            loopableEventInstance.Clear();
        }
    }
}
