/*
 * Runs a chapter quest as a stage stored in storyQuest. Talk moves stage 0 to 1. Collect records
 * rooms 1 to 3 as bits in storyRecords, and moves stage 1 to 2 once all three are set. Talk at
 * stage 2 pays the reward and moves to stage 3. Objective and Count read the same state for
 * display.
 */
using static EmberGrove.EmberGrove;
using System;

namespace EmberGrove
{
    public static class GroveStoryQuest
    {
        public static string Talk(Progress p)
        {
            if (p.storyQuest == 0)
            {
                p.storyQuest = 1;
                return "목수가 숲에서 여신의 문양을 봤대. 세 구역에 남은 기록을 찾아 줘. 아벨로니아가 이었던 세계의 흔적일지도 몰라.";
            }
            if (p.storyQuest == 1)
            {
                return "숲의 각 구역 위쪽에 기록이 있어. 적을 정리하고 세 조각을 조사해 줘.";
            }
            if (p.storyQuest == 2)
            {
                // Moving to stage 3 here makes the reward a one-time payout.
                p.storyQuest = 3;
                p.gold += 30;
                p.scrolls += 2;
                p.rubies += 1;
                return "세 길에 같은 문양이… 우리는 처음부터 서로 다른 존재였던 걸까? 이 기록은 마을에 보관하자. 동전 30 · 주문서 2 · 루비 1 획득!";
            }
            return "기록을 보관했어. 다음 여행을 준비하며 마을을 돌보자. 낙원으로 향하는 길은 아직 찾지 못했어.";
        }

        public static bool Collect(Progress p, int room, bool cleared)
        {
            if (p.storyQuest != 1 || !cleared || room < 1 || room > 3) return false;
            // Room 2 gives bit 2, so rooms 1, 2 and 3 map to bits 1, 2 and 4.
            int bit = 1 << (room - 1);
            // Returns false for a room that is already recorded, so true means a new record.
            if ((p.storyRecords & bit) != 0) return false;
            p.storyRecords |= bit;
            // 7 means all three bits are set.
            if (p.storyRecords == 7) p.storyQuest = 2;
            return true;
        }

        public static bool Missing(Progress p, int room)
        {
            return p.storyQuest == 1 && (p.storyRecords & (1 << (room - 1))) == 0;
        }

        public static int Count(Progress p)
        {
            // Adds the low three bits; for example, storyRecords 5 gives 1 + 0 + 1 = 2.
            return (p.storyRecords & 1) + ((p.storyRecords >> 1) & 1) + ((p.storyRecords >> 2) & 1);
        }

        public static string Objective(Progress p)
        {
            if (p.storyQuest == 0) return "2장 · 끊어진 이름 — 마을 위쪽 주민에게 새 의뢰를 받으세요.";
            if (p.storyQuest == 1) return "2장 · 숲 각 구역의 기록 조사 (" + Count(p) + "/3) — 적을 처치한 뒤 위쪽 비석과 상호작용";
            if (p.storyQuest == 2) return "2장 · 세 기록을 모았습니다. 마을 위쪽 주민에게 보고하세요.";
            return "2장 완료 · 기록을 마을에 보관했습니다. 마을을 발전시키며 다음 여정을 준비하세요.";
        }

        public static readonly string[] Records =
        {
            "낙원의 기록\n\n‘별들이 춤추는 곳을 우리는 낙원이라 불렀다.’\n\n기록 아래에는 서로 다른 세 길을 하나로 잇는 문양이 새겨져 있다.\n누군가 마지막 문장을 긁어 지웠다.",
            "동화의 기록\n\n‘소망이 이루어지는 곳을 우리는 동화라 불렀다.’\n\n찢긴 가장자리에는 이름 하나가 남아 있다. 아벨로니아.\n이 기록을 남긴 존재는 그녀를 잊지 않으려 했다.",
            "천국의 기록\n\n‘인간이기를 포기하고 꿈꾸는 곳을 우리는 천국이라 불렀다.’\n\n세 조각의 문양이 이어졌다. 세상은 갈라졌지만,\n이 기록들은 같은 손에서 쓰였다. 마을로 돌아가 보여 주자."
        };
    }
}
