/*
 * Static save settings shared across the game. The story type picks the save slot, and flags
 * record whether a load is running and whether saving is allowed. LoadGame and SaveGame send
 * default slot numbers to the current story's slot.
 */
using PixelCrushers;

namespace VeldeFen.Highwater.SaversSystem
{
    public static class SaveSystemValues
    {
        public static int CurrentSaveSlot { get; private set; } = 0;

        private const int DefaultSaveSlot = 0;
        private const int ArkSaveSlot = 100;
        private const int AftermathSaveSlot = 200;

        private static bool isLoading = false;
        private static bool shouldSave = false;
        private static bool _IS_NEW_GAME;

        public static bool IsLoading => isLoading;

        public static bool IsNewGame
        {
            set => _IS_NEW_GAME = value;
            get => _IS_NEW_GAME;
        }

        private static StoryType _storyType;

        public static StoryType StoryType
        {
            set
            {
                _storyType = value;
                // Setting the story also moves the slot: Main gives 0, Ark 100, Aftermath 200, and
                // any other value 0.
                CurrentSaveSlot = _storyType switch
                {
                    StoryType.Main => DefaultSaveSlot,
                    StoryType.Ark => ArkSaveSlot,
                    StoryType.Aftermath => AftermathSaveSlot,
                    _ => DefaultSaveSlot
                };
            }
            get => _storyType;
        }
        
        public static bool IsBoatDrivingStory
        {
            get
            {
                return _storyType switch
                {
                    StoryType.Main or StoryType.Aftermath => true,
                    _ => false
                };
            }
        }

        

        public static void SetIsLoading()
        {
            isLoading = true;
        }

        public static void SetNotLoading()
        {
            isLoading = false;
        }

        public static void SetIsShouldSave()
        {
            shouldSave = true;
        }

        public static void SetNotShouldSave()
        {
            shouldSave = false;
        }

        public static void LoadGame(int slot = 0)
        {
            SetIsLoading();

            // Any story base slot is swapped for the current one, e.g. LoadGame() under Ark loads
            // slot 100, while LoadGame(3) loads slot 3. The loading flag stays set until
            // SetNotLoading is called.
            if (slot is DefaultSaveSlot or ArkSaveSlot or AftermathSaveSlot) slot = CurrentSaveSlot;
            
            SaveSystem.LoadFromSlot(slot);
        }

        public static void SaveGame(int slot = 0)
        {
            // Unless SetIsShouldSave has been called, nothing is written and no indicator shows.
            if (!shouldSave) return;
            
            SaveSystem.SaveToSlot(CurrentSaveSlot);

            // Once saving is allowed, the story slot is always written, and a slot from 1 to 99
            // also gets a copy. E.g. SaveGame(5) under Ark writes 100 and 5, while SaveGame(150)
            // writes only 100.
            if (slot > 0 && slot < ArkSaveSlot)
            {
                SaveSystem.SaveToSlot(slot);
            }
            
            SavingIndicator.ShowSaveIndicator();
        }
    }
}
