/*
 * Holds the prefabs a level is built from and picks among them: the robot by the scene's place in
 * the level sequence, ruins by variant, boxes by height and columns by length, falling back to a
 * base prefab.
 */
using UnityEngine;

namespace Umbra
{
    public sealed class UmbraKit : ScriptableObject
    {
        public GameObject tile, robot, box, pillar, exit, cameraRig, sun,
                          shortBox, tallBox, toppleColumn2, toppleColumn3,
                          solarPanel, sunOpensDoor, sunClosesDoor;

        /// <summary>Wear stage 1 up to level 6, then one more stage every five levels, up to the last model.</summary>
        public static int RobotWearStage(int levelNumber)
        {
            // Integer division keeps five levels per stage: level 7 gives 2, level 12 gives 2 + 5
            // / 5 = 3, and the clamp caps at 8 from level 37.
            return levelNumber <= 6 ? 1 : Mathf.Clamp(2 + (levelNumber - 7) / 5, 2, 8);
        }

        public GameObject[] robotWearStages = new GameObject[8];
        public GameObject[] ruins = new GameObject[6];

        public GameObject RobotForScene(string scenePath)
        {
            var sequence = Resources.Load<UmbraLevelSequence>("UmbraLevelSequence");
            int order = sequence != null ? sequence.IndexOf(scenePath) : -1;
            // An unlisted scene or missing sequence asset gets stage 1; stage is never below 1, so
            // stage - 1 is a valid index, and an empty slot falls back to robot.
            int stage = order >= 0 ? RobotWearStage(order + 1) : 1;
            return robotWearStages != null && stage <= robotWearStages.Length
                && robotWearStages[stage - 1] != null ? robotWearStages[stage - 1] : robot;
        }

        public GameObject RuinPrefab(int variant)
        {
            return ruins != null && variant >= 0 && variant < ruins.Length && ruins[variant] != null
                ? ruins[variant] : pillar;
        }

        public GameObject ColumnPrefab(int length) { return length == 2 ? toppleColumn2 : toppleColumn3; }
        public GameObject BoxPrefab(int height)
        { return height == 3 ? tallBox : height == 1 ? shortBox : box; }
    }
}
