/*
 * Drives the row-blast effect on the board: RowBlast marks candies along one row for delayed
 * destruction, and the RowBlastFX methods spawn the flame visuals that go with it. RowBlast walks
 * right from the origin cell, then left from the cell beside it. It sets each candy's death time
 * from its distance to the origin, so the blast travels as a wave, and stops each direction at the
 * first cell that can stop stripes unless blockers are bypassed. The FX methods repeat the same
 * stop search to place hit particles and aim moving flame trails. RowBlastFX2 draws a cross at the
 * origin, stores it in rowBlast2Pos and schedules RowBlastFX2_2 and RowBlastFX2_3 by name, which
 * draw crosses along the neighbouring rows and columns. After marking, RowBlast calls
 * SetNextMoveToAt, which moves the next move time one second ahead and holds back candy animations
 * and the array and cascade checks to match.
 */
using UnityEngine;

public partial class Match3 : MonoBehaviour {
    /// <summary>
    /// Single-row flame visual: two jets start at pos and slide to the furthest reachable cell on
    /// each side, and a hit burst plays at each blocker, timed to the jet's arrival. Nothing on the
    /// board is changed here.
    /// </summary>
    private void RowBlastFX(Int2 pos) {
        // Bot boards skip every visual; this returns before any object is spawned.
        if (isBot) return;
        // Every spawned effect is offset by -0.05 in z from the cell position that IndexToWorld
        // gives.
        Vector3 gap = new Vector3(0, 0, -0.05f);
        // obj1 is later aimed at the left end (end1) and obj2 at the right end (end2), so the 270
        // and 90 degree rotations face each jet along its own direction.
        GameObject obj1 = (GameObject)Instantiate(flameJet, IndexToWorld(pos) + gap, Quaternion.Euler(0, 0, 270));
        GameObject obj2 = (GameObject)Instantiate(flameJet, IndexToWorld(pos) + gap, Quaternion.Euler(0, 0, 90));
        // lastGoodX trails the scan by one cell. When a blocker is found it holds the last cell
        // before it. Invalid indices do not stop the scan and still advance lastGoodX, so the jet
        // passes over holes.
        int lastGoodX = pos.x;
        for (int i = (pos.x + 1); i < nX; i++) {
            Int2 potential = new Int2(i, pos.y);
            if (IsValidIndex(potential) && CanStopStripes(potential)) {
                Int2 end = new Int2(lastGoodX, pos.y);
                Vector3 end3 = IndexToWorld(end);
                end3.x += 0.05f;
                // The burst sits on the last open cell, nudged 0.05 toward the blocker, and its
                // start delay is the travel time. Example: pos.x 4, blocker at x 7, so lastGoodX
                // is 6 and the delay is 2 / stripeSpeed.
                GameObject obj = (GameObject)Instantiate(flameJetHit, end3 + gap, Quaternion.Euler(0, 0, 0));
                obj.GetComponent<ParticleSystem>().startDelay = (lastGoodX - pos.x) * 1.0f / stripeSpeed;
                obj.GetComponent<ParticleSystem>().Play();
                break;
            }
            lastGoodX = i;
        }
        // With no blocker to the right, lastGoodX ends at nX - 1, so the jet runs to the last
        // column.
        Int2 finish2 = new Int2(lastGoodX, pos.y);
        lastGoodX = pos.x;
        for (int i = (pos.x - 1); i > -1; i--) {
            Int2 potential = new Int2(i, pos.y);
            if (IsValidIndex(potential) && CanStopStripes(potential)) {
                Int2 end = new Int2(lastGoodX, pos.y);
                Vector3 end3 = IndexToWorld(end);
                end3.x -= 0.05f;
                GameObject obj = (GameObject)Instantiate(flameJetHit, end3 + gap, Quaternion.Euler(0, 0, 0));
                obj.GetComponent<ParticleSystem>().startDelay = (pos.x - lastGoodX) * 1.0f / stripeSpeed;
                obj.GetComponent<ParticleSystem>().Play();
                break;
            }
            lastGoodX = i;
        }
        Int2 finish1 = new Int2(lastGoodX, pos.y);
        Vector3 end1 = IndexToWorld(finish1);
        Vector3 end2 = IndexToWorld(finish2);
        end1.x -= 0.05f;
        end2.x += 0.05f;
        // By this point lastGoodX holds the left end, so dur1 is the left travel time. Example:
        // pos.x 4 with no blocker to the left leaves lastGoodX at 0, so dur1 is 4 / stripeSpeed,
        // matching the burst delay formula.
        float dur1 = (pos.x - lastGoodX) * 1.0f / stripeSpeed;
        float dur2 = (finish2.x - pos.x) * 1.0f / stripeSpeed;
        obj1.GetComponent<PolyTrailMoveTo>().duration = dur1;
        obj2.GetComponent<PolyTrailMoveTo>().duration = dur2;
        obj1.GetComponent<PolyTrailMoveTo>().SetTarget(end1, Time.time);
        obj2.GetComponent<PolyTrailMoveTo>().SetTarget(end2, Time.time);
        obj1.GetComponent<PolyTrailMoveTo>().ignoreY = true;
        obj2.GetComponent<PolyTrailMoveTo>().ignoreY = true;

        // The two jets wobble on y with opposite signs over the same time they take to travel.
        obj1.GetComponent<SineTranslate>().duration = dur1;
        obj1.GetComponent<SineTranslate>().amplitude = new Vector3(0, -0.03f, 0);
        obj1.GetComponent<SineTranslate>().Play();
        obj2.GetComponent<SineTranslate>().duration = dur2;
        obj2.GetComponent<SineTranslate>().amplitude = new Vector3(0, 0.03f, 0);
        obj2.GetComponent<SineTranslate>().Play();
    }

    /// <summary>
    /// Cross-shaped flame visual: a stop search in four directions places hit bursts, and four
    /// flameJet2 trails leave pos along the row and column. It then schedules two offset copies of
    /// the effect.
    /// </summary>
    private void RowBlastFX2(Int2 pos) {
        if (isBot) return;
        Vector3 gap = new Vector3(0, 0, -0.05f);
        int lastGoodX = pos.x;
        for (int i = (pos.x + 1); i < nX; i++) {
            Int2 potential = new Int2(i, pos.y);
            if (IsValidIndex(potential) && CanStopStripes(potential)) {
                Int2 end = new Int2(lastGoodX, pos.y);
                Vector3 end3 = IndexToWorld(end);
                end3.x += 0.05f;
                GameObject obj = (GameObject)Instantiate(flameJetHit, end3 + gap, Quaternion.Euler(0, 0, 0));
                // Example: pos.x 4, blocker at x 7, lastGoodX 6, so the delay is (6 - 1 - 4) /
                // stripeSpeed = 1 / stripeSpeed.
                obj.GetComponent<ParticleSystem>().startDelay = (lastGoodX - 1 - pos.x) * 1.0f / stripeSpeed;
                obj.GetComponent<ParticleSystem>().Play();
                break;
            }
            lastGoodX = i;
        }
        Int2 finish2 = new Int2(lastGoodX, pos.y);
        lastGoodX = pos.x;
        for (int i = (pos.x - 1); i > -1; i--) {
            Int2 potential = new Int2(i, pos.y);
            if (IsValidIndex(potential) && CanStopStripes(potential)) {
                Int2 end = new Int2(lastGoodX, pos.y);
                Vector3 end3 = IndexToWorld(end);
                end3.x -= 0.05f;
                GameObject obj = (GameObject)Instantiate(flameJetHit, end3 + gap, Quaternion.Euler(0, 0, 0));
                obj.GetComponent<ParticleSystem>().startDelay = (pos.x - lastGoodX) * 1.0f / stripeSpeed;
                obj.GetComponent<ParticleSystem>().Play();
                break;
            }
            lastGoodX = i;
        }
        Int2 finish1 = new Int2(lastGoodX, pos.y);
        Vector3 end1 = IndexToWorld(finish1);
        Vector3 end2 = IndexToWorld(finish2);
        lastGoodX = pos.y;
        // The vertical scans run one step past the board, to nY upward and to -1 downward. With no
        // blocker, lastGoodX ends at nY or -1, so finish4 and start4 can lie one row outside the
        // index range. The variable keeps the name lastGoodX but holds a y index here.
        for (int i = (pos.y + 1); i < (nY + 1); i++) {
            Int2 potential = new Int2(pos.x, i);
            if (IsValidIndex(potential) && CanStopStripes(potential)) {
                Int2 end = new Int2(pos.x, lastGoodX);
                Vector3 end3 = IndexToWorld(end);
                end3.y += 0.05f;
                GameObject obj = (GameObject)Instantiate(flameJetHit, end3 + gap, Quaternion.Euler(0, 0, 0));
                obj.GetComponent<ParticleSystem>().startDelay = (lastGoodX - 1 - pos.y) * 1.0f / stripeSpeed;
                obj.GetComponent<ParticleSystem>().Play();
                break;
            }
            lastGoodX = i;
        }
        Int2 finish4 = new Int2(pos.x, lastGoodX);
        lastGoodX = pos.y;
        for (int i = (pos.y - 1); i > -2; i--) {
            Int2 potential = new Int2(pos.x, i);
            if (IsValidIndex(potential) && CanStopStripes(potential)) {
                Int2 end = new Int2(pos.x, lastGoodX);
                Vector3 end3 = IndexToWorld(end);
                end3.y -= 0.05f;
                GameObject obj = (GameObject)Instantiate(flameJetHit, end3 + gap, Quaternion.Euler(0, 0, 0));
                obj.GetComponent<ParticleSystem>().startDelay = (pos.y - lastGoodX) * 1.0f / stripeSpeed;
                obj.GetComponent<ParticleSystem>().Play();
                break;
            }
            lastGoodX = i;
        }
        Int2 start4 = new Int2(pos.x, lastGoodX);
        Vector3 end4 = IndexToWorld(start4);
        Vector3 end5 = IndexToWorld(finish4);
        // The trail targets are pushed 0.1 past their end cells, a larger nudge than the 0.05 used
        // in RowBlastFX.
        end1.x -= 0.1f;
        end2.x += 0.1f;
        end4.y -= 0.1f;
        end5.y += 0.1f;
        // accelrate is the ratio of the two stripe speeds. It scales each wobble frequency, so
        // faster trails wobble faster in the same proportion.
        float accelrate = stripeSpeed2 / stripeSpeed;
        // These durations use the full distance from pos to the board edge and ignore where the
        // stop search ended. Example: pos.x 3 gives dur1 = 3 / stripeSpeed2 even if a blocker sits
        // at x 2.
        float dur1 = pos.x * 1.0f / stripeSpeed2;
        float dur2 = (nX - 1 - pos.x) * 1.0f / stripeSpeed2;
        float dur4 = pos.y * 1.0f / stripeSpeed2;
        float dur5 = (nY - 1 - pos.y) * 1.0f / stripeSpeed2;
        GameObject obj1 = (GameObject)(Instantiate(flameJet2, IndexToWorld(pos) + gap, Quaternion.Euler(0, 0, 0)));
        GameObject obj2 = (GameObject)(Instantiate(flameJet2, IndexToWorld(pos) + gap, Quaternion.Euler(0, 0, 0)));
        GameObject obj4 = (GameObject)(Instantiate(flameJet2, IndexToWorld(pos) + gap, Quaternion.Euler(0, 0, 0)));
        GameObject obj5 = (GameObject)(Instantiate(flameJet2, IndexToWorld(pos) + gap, Quaternion.Euler(0, 0, 0)));
        obj1.GetComponent<PolyTrailMoveTo>().SetTarget(end1, Time.time);
        obj1.GetComponent<PolyTrailMoveTo>().ignoreY = true;
        obj1.GetComponent<PolyTrailMoveTo>().duration = dur1;
        obj1.GetComponent<SineTranslate>().duration = dur1;
        obj1.GetComponent<SineTranslate>().amplitude = new Vector3(0, -0.03f, 0);
        obj1.GetComponent<SineTranslate>().frequency = new Vector3(0, 40.0f * accelrate, 0);
        obj1.GetComponent<SineTranslate>().Play();
        obj2.GetComponent<PolyTrailMoveTo>().SetTarget(end2, Time.time);
        obj2.GetComponent<PolyTrailMoveTo>().ignoreY = true;
        obj2.GetComponent<PolyTrailMoveTo>().duration = dur2;
        obj2.GetComponent<SineTranslate>().duration = dur2;
        obj2.GetComponent<SineTranslate>().amplitude = new Vector3(0, 0.15f, 0);
        obj2.GetComponent<SineTranslate>().frequency = new Vector3(0, 30.0f * accelrate, 0);
        obj2.GetComponent<SineTranslate>().Play();
        obj4.GetComponent<PolyTrailMoveTo>().SetTarget(end4, Time.time);
        obj4.GetComponent<PolyTrailMoveTo>().ignoreX = true;
        obj4.GetComponent<PolyTrailMoveTo>().duration = dur4;
        obj4.GetComponent<SineTranslate>().duration = dur4;
        obj4.GetComponent<SineTranslate>().amplitude = new Vector3(-0.15f, 0, 0);
        obj4.GetComponent<SineTranslate>().frequency = new Vector3(20.0f * accelrate, 0, 0);
        obj4.GetComponent<SineTranslate>().Play();
        obj5.GetComponent<PolyTrailMoveTo>().SetTarget(end5, Time.time);
        obj5.GetComponent<PolyTrailMoveTo>().ignoreX = true;
        obj5.GetComponent<PolyTrailMoveTo>().duration = dur5;
        obj5.GetComponent<SineTranslate>().duration = dur5;
        obj5.GetComponent<SineTranslate>().amplitude = new Vector3(-0.15f, 0, 0);
        obj5.GetComponent<SineTranslate>().frequency = new Vector3(30.0f * accelrate, 0, 0);
        obj5.GetComponent<SineTranslate>().Play();
        // RowBlastFX2_2 and RowBlastFX2_3 take no arguments and read this field when they run, 0.1
        // s and 0.2 s later. Another call to RowBlastFX2 before then replaces the origin they use.
        // Invoke finds them by their string names, so those names must match the method names.
        rowBlast2Pos = new Int2(pos.x, pos.y);
        Invoke("RowBlastFX2_2", 0.1f);
        Invoke("RowBlastFX2_3", 0.2f);

    }
    /// <summary>
    /// Runs 0.1 s after RowBlastFX2. It does the same work, but the stop searches follow row pos.y
    /// - 1 and column pos.x - 1, and every burst delay gets 0.05 added. The trails still start from
    /// pos itself, and this method has no isBot check of its own.
    /// </summary>
    private void RowBlastFX2_2() {
        Int2 pos = rowBlast2Pos;
        Vector3 gap = new Vector3(0, 0, -0.05f);
        int lastGoodX = pos.x;
        for (int i = (pos.x + 1); i < nX; i++) {
            Int2 potential = new Int2(i, pos.y - 1);
            if (IsValidIndex(potential) && CanStopStripes(potential)) {
                Int2 end = new Int2(lastGoodX, pos.y - 1);
                Vector3 end3 = IndexToWorld(end);
                end3.x += 0.05f;
                GameObject obj = (GameObject)Instantiate(flameJetHit, end3 + gap, Quaternion.Euler(0, 0, 0));
                obj.GetComponent<ParticleSystem>().startDelay = (lastGoodX - 1 - pos.x) * 1.0f / stripeSpeed + 0.05f;
                obj.GetComponent<ParticleSystem>().Play();
                break;
            }
            lastGoodX = i;
        }
        // The trail end keeps pos.y rather than the searched row pos.y - 1. Only the x found by
        // the search carries over.
        Int2 finish2 = new Int2(lastGoodX, pos.y);
        lastGoodX = pos.x;
        for (int i = (pos.x - 1); i > -1; i--) {
            Int2 potential = new Int2(i, pos.y - 1);
            if (IsValidIndex(potential) && CanStopStripes(potential)) {
                Int2 end = new Int2(lastGoodX, pos.y - 1);
                Vector3 end3 = IndexToWorld(end);
                end3.x -= 0.05f;
                GameObject obj = (GameObject)Instantiate(flameJetHit, end3 + gap, Quaternion.Euler(0, 0, 0));
                obj.GetComponent<ParticleSystem>().startDelay = (pos.x - lastGoodX) * 1.0f / stripeSpeed + 0.05f;
                obj.GetComponent<ParticleSystem>().Play();
                break;
            }
            lastGoodX = i;
        }
        Int2 finish1 = new Int2(lastGoodX, pos.y);
        Vector3 end1 = IndexToWorld(finish1);
        Vector3 end2 = IndexToWorld(finish2);
        lastGoodX = pos.y;
        for (int i = (pos.y + 1); i < (nY + 1); i++) {
            Int2 potential = new Int2(pos.x - 1, i);
            if (IsValidIndex(potential) && CanStopStripes(potential)) {
                Int2 end = new Int2(pos.x - 1, lastGoodX);
                Vector3 end3 = IndexToWorld(end);
                end3.y += 0.05f;
                GameObject obj = (GameObject)Instantiate(flameJetHit, end3 + gap, Quaternion.Euler(0, 0, 0));
                obj.GetComponent<ParticleSystem>().startDelay = (lastGoodX - 1 - pos.y) * 1.0f / stripeSpeed + 0.05f;
                obj.GetComponent<ParticleSystem>().Play();
                break;
            }
            lastGoodX = i;
        }
        // The column end keeps pos.x rather than the searched column pos.x - 1.
        Int2 finish4 = new Int2(pos.x, lastGoodX);
        lastGoodX = pos.y;
        for (int i = (pos.y - 1); i > -2; i--) {
            Int2 potential = new Int2(pos.x - 1, i);
            if (IsValidIndex(potential) && CanStopStripes(potential)) {
                Int2 end = new Int2(pos.x - 1, lastGoodX);
                Vector3 end3 = IndexToWorld(end);
                end3.y -= 0.05f;
                GameObject obj = (GameObject)Instantiate(flameJetHit, end3 + gap, Quaternion.Euler(0, 0, 0));
                obj.GetComponent<ParticleSystem>().startDelay = (pos.y - lastGoodX) * 1.0f / stripeSpeed + 0.05f;
                obj.GetComponent<ParticleSystem>().Play();
                break;
            }
            lastGoodX = i;
        }
        Int2 start4 = new Int2(pos.x, lastGoodX);
        Vector3 end4 = IndexToWorld(start4);
        Vector3 end5 = IndexToWorld(finish4);
        end1.x -= 0.1f;
        end2.x += 0.1f;
        end4.y -= 0.1f;
        end5.y += 0.1f;
        float accelrate = stripeSpeed2 / stripeSpeed;
        float dur1 = pos.x * 1.0f / stripeSpeed2;
        float dur2 = (nX - 1 - pos.x) * 1.0f / stripeSpeed2;
        float dur4 = pos.y * 1.0f / stripeSpeed2;
        float dur5 = (nY - 1 - pos.y) * 1.0f / stripeSpeed2;
        GameObject obj1 = (GameObject)(Instantiate(flameJet2, IndexToWorld(pos) + gap, Quaternion.Euler(0, 0, 0)));
        GameObject obj2 = (GameObject)(Instantiate(flameJet2, IndexToWorld(pos) + gap, Quaternion.Euler(0, 0, 0)));
        GameObject obj4 = (GameObject)(Instantiate(flameJet2, IndexToWorld(pos) + gap, Quaternion.Euler(0, 0, 0)));
        GameObject obj5 = (GameObject)(Instantiate(flameJet2, IndexToWorld(pos) + gap, Quaternion.Euler(0, 0, 0)));
        obj1.GetComponent<PolyTrailMoveTo>().SetTarget(end1, Time.time);
        obj1.GetComponent<PolyTrailMoveTo>().ignoreY = true;
        obj1.GetComponent<PolyTrailMoveTo>().duration = dur1;
        obj1.GetComponent<SineTranslate>().duration = dur1;
        obj1.GetComponent<SineTranslate>().amplitude = new Vector3(0, 0.15f, 0);
        obj1.GetComponent<SineTranslate>().frequency = new Vector3(0, 20.0f * accelrate, 0);
        obj1.GetComponent<SineTranslate>().Play();
        obj2.GetComponent<PolyTrailMoveTo>().SetTarget(end2, Time.time);
        obj2.GetComponent<PolyTrailMoveTo>().ignoreY = true;
        obj2.GetComponent<PolyTrailMoveTo>().duration = dur2;
        obj2.GetComponent<SineTranslate>().duration = dur2;
        obj2.GetComponent<SineTranslate>().amplitude = new Vector3(0, -0.15f, 0);
        obj2.GetComponent<SineTranslate>().frequency = new Vector3(0, 20.0f * accelrate, 0);
        obj2.GetComponent<SineTranslate>().Play();
        obj4.GetComponent<PolyTrailMoveTo>().SetTarget(end4, Time.time);
        obj4.GetComponent<PolyTrailMoveTo>().ignoreX = true;
        obj4.GetComponent<PolyTrailMoveTo>().duration = dur4;
        obj4.GetComponent<SineTranslate>().duration = dur4;
        obj4.GetComponent<SineTranslate>().amplitude = new Vector3(0.03f, 0, 0);
        obj4.GetComponent<SineTranslate>().frequency = new Vector3(40.0f * accelrate, 0, 0);
        obj4.GetComponent<SineTranslate>().Play();
        obj5.GetComponent<PolyTrailMoveTo>().SetTarget(end5, Time.time);
        obj5.GetComponent<PolyTrailMoveTo>().ignoreX = true;
        obj5.GetComponent<PolyTrailMoveTo>().duration = dur5;
        obj5.GetComponent<SineTranslate>().duration = dur5;
        obj5.GetComponent<SineTranslate>().amplitude = new Vector3(-0.03f, 0, 0);
        obj5.GetComponent<SineTranslate>().frequency = new Vector3(40.0f * accelrate, 0, 0);
        obj5.GetComponent<SineTranslate>().Play();
    }
    /// <summary>
    /// Runs 0.2 s after RowBlastFX2. It mirrors RowBlastFX2_2 on row pos.y + 1 and column pos.x +
    /// 1, with 0.1 added to every burst delay and different wobble signs and frequencies.
    /// </summary>
    private void RowBlastFX2_3() {
        Int2 pos = rowBlast2Pos;
        Vector3 gap = new Vector3(0, 0, -0.05f);
        int lastGoodX = pos.x;
        for (int i = (pos.x + 1); i < nX; i++) {
            Int2 potential = new Int2(i, pos.y + 1);
            if (IsValidIndex(potential) && CanStopStripes(potential)) {
                Int2 end = new Int2(lastGoodX, pos.y + 1);
                Vector3 end3 = IndexToWorld(end);
                end3.x += 0.05f;
                GameObject obj = (GameObject)Instantiate(flameJetHit, end3 + gap, Quaternion.Euler(0, 0, 0));
                obj.GetComponent<ParticleSystem>().startDelay = (lastGoodX - 1 - pos.x) * 1.0f / stripeSpeed + 0.1f;
                obj.GetComponent<ParticleSystem>().Play();
                break;
            }
            lastGoodX = i;
        }
        Int2 finish2 = new Int2(lastGoodX, pos.y);
        lastGoodX = pos.x;
        for (int i = (pos.x - 1); i > -1; i--) {
            Int2 potential = new Int2(i, pos.y + 1);
            if (IsValidIndex(potential) && CanStopStripes(potential)) {
                Int2 end = new Int2(lastGoodX, pos.y + 1);
                Vector3 end3 = IndexToWorld(end);
                end3.x -= 0.05f;
                GameObject obj = (GameObject)Instantiate(flameJetHit, end3 + gap, Quaternion.Euler(0, 0, 0));
                obj.GetComponent<ParticleSystem>().startDelay = (pos.x - lastGoodX) * 1.0f / stripeSpeed + 0.1f;
                obj.GetComponent<ParticleSystem>().Play();
                break;
            }
            lastGoodX = i;
        }
        Int2 finish1 = new Int2(lastGoodX, pos.y);
        Vector3 end1 = IndexToWorld(finish1);
        Vector3 end2 = IndexToWorld(finish2);
        lastGoodX = pos.y;
        for (int i = (pos.y + 1); i < (nY + 1); i++) {
            Int2 potential = new Int2(pos.x + 1, i);
            if (IsValidIndex(potential) && CanStopStripes(potential)) {
                Int2 end = new Int2(pos.x + 1, lastGoodX);
                Vector3 end3 = IndexToWorld(end);
                end3.y += 0.05f;
                GameObject obj = (GameObject)Instantiate(flameJetHit, end3 + gap, Quaternion.Euler(0, 0, 0));
                obj.GetComponent<ParticleSystem>().startDelay = (lastGoodX - 1 - pos.y) * 1.0f / stripeSpeed + 0.1f;
                obj.GetComponent<ParticleSystem>().Play();
                break;
            }
            lastGoodX = i;
        }
        Int2 finish4 = new Int2(pos.x, lastGoodX);
        lastGoodX = pos.y;
        for (int i = (pos.y - 1); i > -2; i--) {
            Int2 potential = new Int2(pos.x + 1, i);
            if (IsValidIndex(potential) && CanStopStripes(potential)) {
                Int2 end = new Int2(pos.x + 1, lastGoodX);
                Vector3 end3 = IndexToWorld(end);
                end3.y -= 0.05f;
                GameObject obj = (GameObject)Instantiate(flameJetHit, end3 + gap, Quaternion.Euler(0, 0, 0));
                obj.GetComponent<ParticleSystem>().startDelay = (pos.y - lastGoodX) * 1.0f / stripeSpeed + 0.1f;
                obj.GetComponent<ParticleSystem>().Play();
                break;
            }
            lastGoodX = i;
        }
        Int2 start4 = new Int2(pos.x, lastGoodX);
        Vector3 end4 = IndexToWorld(start4);
        Vector3 end5 = IndexToWorld(finish4);
        end1.x -= 0.1f;
        end2.x += 0.1f;
        end4.y -= 0.1f;
        end5.y += 0.1f;
        float accelrate = stripeSpeed2 / stripeSpeed;
        float dur1 = pos.x * 1.0f / stripeSpeed2;
        float dur2 = (nX - 1 - pos.x) * 1.0f / stripeSpeed2;
        float dur4 = pos.y * 1.0f / stripeSpeed2;
        float dur5 = (nY - 1 - pos.y) * 1.0f / stripeSpeed2;
        GameObject obj1 = (GameObject)(Instantiate(flameJet2, IndexToWorld(pos) + gap, Quaternion.Euler(0, 0, 0)));
        GameObject obj2 = (GameObject)(Instantiate(flameJet2, IndexToWorld(pos) + gap, Quaternion.Euler(0, 0, 0)));
        GameObject obj4 = (GameObject)(Instantiate(flameJet2, IndexToWorld(pos) + gap, Quaternion.Euler(0, 0, 0)));
        GameObject obj5 = (GameObject)(Instantiate(flameJet2, IndexToWorld(pos) + gap, Quaternion.Euler(0, 0, 0)));
        obj1.GetComponent<PolyTrailMoveTo>().SetTarget(end1, Time.time);
        obj1.GetComponent<PolyTrailMoveTo>().ignoreY = true;
        obj1.GetComponent<PolyTrailMoveTo>().duration = dur1;
        obj1.GetComponent<SineTranslate>().duration = dur1;
        obj1.GetComponent<SineTranslate>().amplitude = new Vector3(0, -0.15f, 0);
        obj1.GetComponent<SineTranslate>().frequency = new Vector3(0, 30.0f * accelrate, 0);
        obj1.GetComponent<SineTranslate>().Play();
        obj2.GetComponent<PolyTrailMoveTo>().SetTarget(end2, Time.time);
        obj2.GetComponent<PolyTrailMoveTo>().ignoreY = true;
        obj2.GetComponent<PolyTrailMoveTo>().duration = dur2;
        obj2.GetComponent<SineTranslate>().duration = dur2;
        obj2.GetComponent<SineTranslate>().amplitude = new Vector3(0, 0.03f, 0);
        obj2.GetComponent<SineTranslate>().frequency = new Vector3(0, 40.0f * accelrate, 0);
        obj2.GetComponent<SineTranslate>().Play();
        obj4.GetComponent<PolyTrailMoveTo>().SetTarget(end4, Time.time);
        obj4.GetComponent<PolyTrailMoveTo>().ignoreX = true;
        obj4.GetComponent<PolyTrailMoveTo>().duration = dur4;
        obj4.GetComponent<SineTranslate>().duration = dur4;
        obj4.GetComponent<SineTranslate>().amplitude = new Vector3(0.15f, 0, 0);
        obj4.GetComponent<SineTranslate>().frequency = new Vector3(30.0f * accelrate, 0, 0);
        obj4.GetComponent<SineTranslate>().Play();
        obj5.GetComponent<PolyTrailMoveTo>().SetTarget(end5, Time.time);
        obj5.GetComponent<PolyTrailMoveTo>().ignoreX = true;
        obj5.GetComponent<PolyTrailMoveTo>().duration = dur5;
        obj5.GetComponent<SineTranslate>().duration = dur5;
        obj5.GetComponent<SineTranslate>().amplitude = new Vector3(0.15f, 0, 0);
        obj5.GetComponent<SineTranslate>().frequency = new Vector3(20.0f * accelrate, 0, 0);
        obj5.GetComponent<SineTranslate>().Play();
    }

    /// <summary>
    /// Passing a waveDelay of 0 makes the main overload choose its position-based default, and a
    /// phaseOffset of 0 starts the wave at once.
    /// </summary>
    private bool RowBlast(Int2 pos, bool bypassStripeBlockers = false) {
        return RowBlast( pos, 0, 0, bypassStripeBlockers );
    }
    
    /// <summary>
    /// Marks the candies along pos's row for destruction and returns true if any marked candy
    /// reports DestroyedBySpecialCandy. Deaths are not immediate: each candy gets a deathDelay that
    /// grows with its distance from pos.
    /// </summary>
    private bool RowBlast( Int2 pos, float waveDelay, float phaseOffset, bool bypassStripeBlockers = false, float extraDelay = 0 )
    {
        bool destroySpecial = false;
        Int2 look = new Int2( pos.x, pos.y );
        if ( waveDelay <= 0 ) {
            // Origins in the outer quarters of the row get a faster wave. Example, nX 8: columns
            // 0, 1 and 7 get 0.08, and columns 2 to 6 get 0.15.
            waveDelay = pos.x < nX * 0.25f || pos.x > nX * 0.75f ? 0.08f : 0.15f;
        }
        // The rightward pass starts at pos.x itself, so the origin is handled here and the
        // leftward pass starts one cell over. If the origin can stop stripes and bypass is off,
        // this pass ends at once while the leftward pass still runs.
        for ( int i = pos.x; i < nX; i++ )
        {
            look.x = i;
            // Invalid indices are skipped without ending the scan, so the wave crosses holes in
            // the board.
            if ( IsValidIndex( look ) )
            {
                if ( !CanStopStripes( look ) || bypassStripeBlockers )
                {
                    // A PawPrint modifier on a cleared cell sets wasChocolateCleared for code
                    // elsewhere in the class.
                    if ( GetCandy( look ).modifier == CandyModifier.PawPrint) wasChocolateCleared = true;
                    GetCandy( look ).destroyThis = true;
                    // Example: waveDelay 0.15, phaseOffset 0, a candy 3 cells away dies after 0.45
                    // s.
                    GetCandy( look ).deathDelay = waveDelay * Mathf.Abs( look.x - pos.x ) + phaseOffset;
                    if ( DestroyedBySpecialCandy( look ) ) destroySpecial = true;
                }
                else
                {
                    // A blocker is still destroyed unless it is invincible, 0.2 s earlier than an
                    // open cell at the same distance. Example: 3 cells at 0.15 gives 0.25 s. The
                    // delay can go negative near the origin.
                    if ( !IsInvincible( look ) )
                    {
                        GetCandy( look ).destroyThis = true;
                        GetCandy( look ).deathDelay = waveDelay * Mathf.Abs( look.x - pos.x)
                            + phaseOffset
                            - 0.2f // Start earlier.
                            ;
                        if ( DestroyedBySpecialCandy( look ) ) destroySpecial = true;
                    }
                    // A moveable blocker is knocked in the blast direction by a +0.75 x velocity
                    // with a stiffer spring, at the same moment its death would fall. extraDelay
                    // shifts only this knock and no deathDelay.
                    if ( IsMoveable( look ) )
                    {
                        TranslateCandy move = GetTranslator( look );

                        move.SetSpringTightness( 2 );
                        move.AddVelocity( new Vector3( 0.75f, 0, 0), waveDelay * Mathf.Abs( look.x - pos.x)
                            + phaseOffset
                            - 0.2f
                            + extraDelay
                             );
                    }
                    // The first stopper ends this direction, whether it was destroyed or not.
                    break;
                }
            }
        }
        // The leftward mirror starts beside the origin and knocks blockers with -0.75 x.
        for ( int i = pos.x - 1; i > -1; i-- )
        {
            look.x = i;
            if ( IsValidIndex( look ) )
            {
                if ( !CanStopStripes( look ) || bypassStripeBlockers )
                {
                    if ( GetCandy( look ).modifier == CandyModifier.PawPrint) wasChocolateCleared = true;
                    GetCandy( look ).destroyThis = true;
                    GetCandy( look ).deathDelay = waveDelay * Mathf.Abs( look.x - pos.x )
                        + phaseOffset;
                    if ( DestroyedBySpecialCandy( look ) ) destroySpecial = true;
                }
                else
                {
                    if ( !IsInvincible( look ) )
                    {
                        GetCandy( look ).destroyThis = true;
                        GetCandy( look ).deathDelay = waveDelay * Mathf.Abs( look.x - pos.x )
                            + phaseOffset
                            - 0.2f
                            ;
                        if ( DestroyedBySpecialCandy( look ) ) destroySpecial = true;
                    }
                    if ( IsMoveable( look ) )
                    {
                        TranslateCandy move = GetTranslator( look );

                        move.SetSpringTightness( 2 );
                        move.AddVelocity( new Vector3( -0.75f, 0, 0), waveDelay * Mathf.Abs( look.x - pos.x )
                            + phaseOffset
                            - 0.2f
                            + extraDelay
                            );
                    }
                    break;
                }
            }
        }
        // Every blast pushes the next move one second ahead. SetNextMoveToAt skips the board-wide
        // pass when another blast has just done so.
        SetNextMoveToAt( Time.time + 1 );
        return destroySpecial;
    }
    /// <summary>
    /// For multiple row blasts, far more optimised to call this rather than calling them all
    ///  just after each other.
    /// </summary>
    private void SetNextMoveToAt( float t )
    {
        // Only a target later than the current one by more than two frames' deltaTime triggers the
        // pass. Example: the first blast at time 10 sets 11; a second blast the next frame, with
        // deltaTime 0.016, passes 11.016, which is not above 11.032, so nothing more runs.
        if ( t > nextMoveToAt + Time.deltaTime * 2 )
        {
            // nextMoveToAt must be set before ArrayFcn runs, because AnimPause(Int2) reads it as
            // its start time.
            nextMoveToAt = t;
            ArrayFcn( AnimPause );
            ArrayFcn( AnchorCandies );
        }
            
    }
    /// <summary>
    /// This overload fits the single-position signature passed to ArrayFcn and uses the shared
    /// nextMoveToAt.
    /// </summary>
    private void AnimPause( Int2 pos )
    {
        AnimPause( pos, nextMoveToAt );
    }
    private void AnimPause( Int2 pos, float startTime )
    {
        // Restart things at same time.
        if ( GetCandy ( pos ).obj){
            // Cells without an obj, or whose obj has no TranslateCandy, are left untouched.
            TranslateCandy pause = GetCandy ( pos ).obj.GetComponent<TranslateCandy>();
            // Start times only move later; an animation already starting at or after startTime
            // keeps its time.
            if ( pause && pause.GetStartTime() < startTime )
            {
                // nextArrayCheck is only ever extended, to startTime + SWAP_DURATION.
                // nextCascadeStep then becomes at least startTime + 1.5 × SWAP_DURATION and is
                // never pulled earlier.
                if ( startTime + SWAP_DURATION > nextArrayCheck )
                {
                    nextArrayCheck = startTime + SWAP_DURATION;
                    nextCascadeStep = Mathf.Max( nextArrayCheck + SWAP_DURATION * 0.5f, nextCascadeStep );
                }
                pause.SetStartTime( startTime );
            }
         }
    }
}
