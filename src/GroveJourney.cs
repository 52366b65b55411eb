/*
 * Derives story progress from a `Progress` record: which areas are open, whether the first journey
 * is complete, and the next objective text, using the bits of `dungeonClears` plus homes and
 * weapon tier.
 */
using static EmberGrove.EmberGrove;
using UnityEngine;

namespace EmberGrove
{
    public static class GroveJourney
    {
        /// <summary>
        /// Area 0 and family-1 areas are always open; a family f ≥ 2 needs clear bit f−2, so family
        /// 3 needs bit 1 (value 2).
        /// </summary>
        public static bool Unlocked(Progress p, int area) =>
            area >= 0 && area < GroveDungeons.Names.Length && (area == 0 || GroveDungeons.Family(area) == 1 ||
            (p.dungeonClears & (1 << (GroveDungeons.Family(area) - 2))) != 0);
        /// <summary>
        /// Needs story quest 3, all three low clear bits (mask 7), at least 3 homes and weapon tier
        /// 4.
        /// </summary>
        public static bool Complete(Progress p) => p.storyQuest == 3 && (p.dungeonClears & 7) == 7 && p.homes >= 3 && p.weaponTier >= 4;
        /// <summary>
        /// Returns the first unmet step in order (dungeon bits 0, 1, 2, then weapon tier, then
        /// homes); the story quest is not checked here.
        /// </summary>
        public static string Objective(Progress p)
        {
            if ((p.dungeonClears & 1) == 0) return "다음 목표 · 은빛 광산 3층 공략 → 미스릴 장비 제작";
            if ((p.dungeonClears & 2) == 0) return "다음 목표 · 미스릴 장비를 준비하고 황금 유적 3층을 공략하세요.";
            if ((p.dungeonClears & 4) == 0) return "다음 목표 · 오리하르콘 장비를 준비하고 심층 던전 3층을 공략하세요.";
            if (p.weaponTier < 4) return "다음 목표 · 대장간에서 아다만티움 무기까지 재질을 승급하세요.";
            if (p.homes < 3) return $"마을 재건 · 오두막 {p.homes} / 3채 — 중앙 아래 건설 터에서 나무 8개로 건설";
            return "첫 여정 완료! 세 던전과 마을 재건을 마쳤어. 탐험은 계속할 수 있어. 다음 이야기는 준비 중이야.";
        }
    }
}
