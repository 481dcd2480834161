/*
 * Saves where the party stands and restores it on request. RecordData snapshots the boat state
 * from the level manager, plus the position, ID, boat flag and follow flag of the leader and of
 * each party member. ApplyData only parses and keeps that snapshot; nothing moves until a caller
 * runs LoadPartyState for a full restore or PartialLoadPartyState for one that leaves battle
 * characters alone. Both loads return false when no snapshot exists. FixCameraBlendAfterLoad runs
 * after an on-foot load to cut short a camera blend.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using VeldeFen.Highwater.BattleSystem.Character;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Game.Characters;
using PixelCrushers;
using UnityEngine;
using UnityEngine.Serialization;

namespace VeldeFen.Highwater.SaversSystem
{
    public class PartyStateSaver : Saver
    {
        [System.Serializable]
        public class Data
        {
            public List<CharacterData> characters;
            public BoatData boatData;
            public CharacterData leaderData;
        }

        [System.Serializable]
        public class CharacterData
        {
            public string charcterID;
            public Vector3 position;
            public bool isInBoat;
            public string seanNumber;
            public bool isFollowing = true;
            
        }

        [System.Serializable]
        public class BoatData
        {
            public Vector3 boatPos;
            public Vector3 boatRotation;
            public bool driverInBoat;
            public string driverID;
            public bool leadCharacterInBoat;
        }

        #region Internal
        
        private LevelManager levelManager;

        /// <summary>
        /// Null until a snapshot is parsed or recorded; both loads return false while it is null.
        /// </summary>
        private Data data;

        public override void Awake()
        {
            base.Awake();
            TryGetComponent(out levelManager);

            // Awake parses the stored snapshot but does not apply it.
            ApplyData(SaveSystem.currentSavedGameData.GetData(key));
        }
        
        #endregion

        public override string RecordData()
        {
            // Builds a fresh Data on every call and replaces the loaded snapshot, so a later load
            // uses what was just recorded.
            data = new Data();

            data.boatData = levelManager.Boat.GetBoatState();

            data.characters = new List<CharacterData>();

            data.leaderData = new CharacterData();
            
            data.leaderData.position = levelManager.LeadCharacter.Position;
            data.leaderData.charcterID = levelManager.LeadCharacter.GetCharacterId();
            data.leaderData.isInBoat = levelManager.LeadCharacter.animator.GetBool(AnimatorParameters.IN_BOAT);

            if (data.leaderData.isInBoat)
            {
                // The seat is identified by the parent transform's name, which is read only while
                // the character is in the boat and used to seat them again on load.
                data.leaderData.seanNumber = levelManager.LeadCharacter.transform.parent.name;
            }

            foreach (BaseCharacter partyMember in levelManager.Party)
            {
                var characterData = new CharacterData();
                
                characterData.position = partyMember.Position;
                characterData.charcterID = partyMember.GetCharacterId();
                characterData.isInBoat = partyMember.animator.GetBool(AnimatorParameters.IN_BOAT);
                characterData.isFollowing = partyMember.ShouldFollow;

                if (characterData.isInBoat)
                {
                    characterData.seanNumber = partyMember.transform.parent.name;
                }
                
                data.characters.Add(characterData);
            }
            
            return SaveSystem.Serialize(data);
        }

        public override void ApplyData(string s)
        {
            data = SaveSystem.Deserialize<Data>(s, null);
        }

        public bool PartialLoadPartyState(List<string> charactersInBattle = null)
        {
            if (data == null) return false;
            
            var partyIDs = new List<string>();

            // IDs come from the snapshot, so LoadPartyMembers receives the saved party regardless
            // of who is in battle.
            data.characters.ForEach(c => partyIDs.Add(c.charcterID));

            if (levelManager.LeadCharacterID != data.leaderData.charcterID)
            {
                // The leader changes only if the pooled character is playable; otherwise the
                // current leader stays.
                if (CharactersPool.GetCharacter(data.leaderData.charcterID) is PlayableCharacterController character)
                {
                    levelManager.ChangeLeader(character);
                }
            }
            
            levelManager.LoadPartyMembers(partyIDs);
            
            levelManager.Boat.LoadBoatState(data.boatData);
            
            data.characters.ForEach(c =>
            {
                // Positions are restored only when a battle list is given; with null, only the
                // leader, party and boat are loaded. E.g. with A in battle, B on foot and C in the
                // boat, only B is moved.
                if (charactersInBattle != null)
                {
                    if (!charactersInBattle.Contains(c.charcterID) && !c.isInBoat)
                    {
                        var character = (BaseCharacter)CharactersPool.GetCharacter(c.charcterID);

                        character.transform.position = c.position;
                        // Warping the nav agent as well as setting the transform keeps the agent
                        // at the new position.
                        character.navMeshAgent.Warp(c.position);
                        character.ShouldFollow = c.isFollowing;
                    }

                }
            });
            
            return true;
        }
        public bool LoadPartyState(List<string> ignoreCharacters = null)
        {
            if (data == null) return false;

            var partyIDs = new List<string>();

            // The boat is restored first, before any character is seated in it.
            levelManager.Boat.LoadBoatState(data.boatData);

            data.characters.ForEach(c =>
            {
                // Every saved ID is added, ignored ones included, so the party list stays
                // complete.
                partyIDs.Add(c.charcterID);

                if (ignoreCharacters == null || !ignoreCharacters.Contains(c.charcterID))
                {
                    var partyChar = (BaseCharacter)CharactersPool.GetCharacter(c.charcterID);

                    partyChar.transform.position = c.position;

                    partyChar.animator.SetBool(AnimatorParameters.IN_BOAT, c.isInBoat);
                    partyChar.ShouldFollow = c.isFollowing;

                    if (c.isInBoat)
                    {
                        // A character in the boat is placed by the saved seat name; a character on
                        // foot gets a nav agent warp instead.
                        levelManager.Boat.SetCharacterInBoatSeatAfterLoad(partyChar, c.seanNumber);
                    }
                    else
                    {
                        partyChar.navMeshAgent.Warp(c.position);
                    }
                }
            });
            
            var fleetLeader = (BaseCharacter)CharactersPool.GetCharacter(data.leaderData.charcterID);

            if (levelManager.LeadCharacterID != data.leaderData.charcterID)
            {
                if (CharactersPool.GetCharacter(data.leaderData.charcterID) is PlayableCharacterController character)
                {
                    levelManager.ChangeLeader(character);
                }
            }
            
            // An ignored leader keeps its position, boat state and camera settings; only the
            // leader change above and the party load below still run.
            if (ignoreCharacters == null || !ignoreCharacters.Contains(fleetLeader.GetCharacterId()))
            {
                fleetLeader.transform.position = data.leaderData.position;
            
                fleetLeader.animator.SetBool(AnimatorParameters.IN_BOAT, data.leaderData.isInBoat);

                if (levelManager.LeadCharacterID != data.leaderData.charcterID)
                {
                    if (CharactersPool.GetCharacter(data.leaderData.charcterID) is PlayableCharacterController character)
                    {
                        levelManager.ChangeLeader(character);
                    }
                }
                
                if (data.leaderData.isInBoat)
                {
                    levelManager.Boat.SetCharacterInBoatSeatAfterLoad(fleetLeader, data.leaderData.seanNumber);
                        
                    // With the leader in the boat, the camera brain updates and blends in
                    // FixedUpdate, and then the boat prepares its driver.
                    CinemachineCore.Instance.GetActiveBrain(0).m_UpdateMethod = CinemachineBrain.UpdateMethod.FixedUpdate;
                    CinemachineCore.Instance.GetActiveBrain(0).m_BlendUpdateMethod = CinemachineBrain.BrainUpdateMethod.FixedUpdate;

                    levelManager.Boat.PrepareDriver(true);

                        
                }
                else
                {
                    // On foot, the leader leaves the boat at the saved position, and the brain
                    // returns to SmartUpdate with LateUpdate blending before the blend fix starts.
                    fleetLeader.ExitBoat(data.leaderData.position);
                    
                    CinemachineCore.Instance.GetActiveBrain(0).m_UpdateMethod = CinemachineBrain.UpdateMethod.SmartUpdate;
                    CinemachineCore.Instance.GetActiveBrain(0).m_BlendUpdateMethod = CinemachineBrain.BrainUpdateMethod.LateUpdate;
                    StartCoroutine(FixCameraBlendAfterLoad());
                }

                
            }
            
            // Party members are loaded last, after all positions and seats are set.
            levelManager.LoadPartyMembers(partyIDs);

            return true;
        }


        /// <summary>
        /// Checks the active brain at up to five frame ends. At the first blend found, it disables
        /// the brain, moves the main camera and the brain's object to the blend's target camera,
        /// waits one frame, re-enables the brain and stops. If no blend appears in those five
        /// frames, it does nothing.
        /// </summary>
        private IEnumerator FixCameraBlendAfterLoad()
        {
            for (int i = 0; i < 5; i++)
            {
                yield return new WaitForEndOfFrame();
                var brain = CinemachineCore.Instance.GetActiveBrain(0);
                if (brain.IsBlending)
                {
                    ICinemachineCamera cameraToEvaluate;

                    var blend = brain.ActiveBlend;

                    cameraToEvaluate = blend.CamB;
                    
                    brain.enabled = false;
                    if (Camera.main != null)
                    {
                        Camera.main.transform.position = cameraToEvaluate.VirtualCameraGameObject.transform.position;
                    }
                    brain.transform.position = cameraToEvaluate.VirtualCameraGameObject.transform.position;
                    yield return new WaitForEndOfFrame();
                    brain.enabled = true;

                    break;
                }
            }
        }
    }
}
