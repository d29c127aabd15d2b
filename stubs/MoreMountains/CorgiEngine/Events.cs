// Stand-in for the Corgi Engine's events (CorgiEngineEvent, MMCharacterEvent, MMDamageTakenEvent,
// CorgiEnginePointsEvent, MMCameraEvent): not the real Corgi Engine. Triggering one delivers it to
// its MMEventManager listeners.
using UnityEngine;
using MoreMountains.Tools;

namespace MoreMountains.CorgiEngine
{
    public enum CorgiEngineEventTypes { LevelStart, LevelComplete, LevelEnd, Pause, UnPause, PlayerDeath, Respawn, StarPicked, GameOver, CharacterSwitch, CharacterSwap, TogglePause, LoadNextScene }

    public struct CorgiEngineEvent
    {
        public CorgiEngineEventTypes EventType;
        public CorgiEngineEvent(CorgiEngineEventTypes eventType) { EventType = eventType; }
        public static void Trigger(CorgiEngineEventTypes eventType) { MMEventManager.TriggerEvent(new CorgiEngineEvent(eventType)); }
    }

    /// <summary>Only listened to by the game: nothing it reads.</summary>
    public struct MMCharacterEvent { }

    public struct MMDamageTakenEvent
    {
        public Character AffectedCharacter;
        public GameObject Instigator;
        public float CurrentHealth;
        public float DamageCaused;
        public float PreviousHealth;

        public static void Trigger(Character affectedCharacter, GameObject instigator, float currentHealth, float damageCaused, float previousHealth)
        {
            MMEventManager.TriggerEvent(new MMDamageTakenEvent
            {
                AffectedCharacter = affectedCharacter, Instigator = instigator, CurrentHealth = currentHealth,
                DamageCaused = damageCaused, PreviousHealth = previousHealth
            });
        }
    }

    public enum PointsMethods { Add, Set }

    public struct CorgiEnginePointsEvent
    {
        public PointsMethods PointsMethod;
        public int Points;
        public static void Trigger(PointsMethods pointsMethod, int points)
        {
            MMEventManager.TriggerEvent(new CorgiEnginePointsEvent { PointsMethod = pointsMethod, Points = points });
        }
    }

    public enum MMCameraEventTypes { SetTargetCharacter, SetConfiner, StartFollowing, StopFollowing, ResetPriorities }

    public struct MMCameraEvent
    {
        public MMCameraEventTypes EventType;
        public Character TargetCharacter;
        public static void Trigger(MMCameraEventTypes eventType, Character targetCharacter = null)
        {
            MMEventManager.TriggerEvent(new MMCameraEvent { EventType = eventType, TargetCharacter = targetCharacter });
        }
    }
}
