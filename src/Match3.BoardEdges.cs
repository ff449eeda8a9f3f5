/*
 * Builds the 3D models that draw each board cell and its borders. CreateMaskModel first clears the
 * models under a cell's mask object. It then spawns either one plain cell model, when the cell and
 * its four orthogonal neighbours are all non-boundary, or the border pieces that CreateEdge picks
 * from the eight neighbours through IsBoundary. After that it adds overlays for highlight, jelly,
 * ice, portals, exits and level-editor spawn markers. Every spawned object is parented under a
 * mask object, so the next CreateMaskModel call for that cell removes it. Sizes follow shared
 * state (isPortrait, screenHeight, uiScale, platform): Android enlarges slightly, and short
 * landscape screens shrink the z axis by 68/74.
 */
using System.Xml.Serialization;
using UnityEngine;

public partial class Match3 : MonoBehaviour
{
    /// <summary>
    /// Rebuilds every model for the cell at pos. The order matters: clear the old children, create
    /// the dummy, draw the background or borders, then the overlays. Several overlays can stack on
    /// one cell, each parented under GetMask(pos).obj.
    /// </summary>
    void CreateMaskModel(Int2 pos)
    {
        Vector3 eulers = new Vector3(90, 0, 0);
        Quaternion voQuat = Quaternion.Euler(eulers);

        // Unity's Destroy takes effect only after the current frame's update, so childCount stays
        // the same while this loop runs and indexing by i reaches every existing child.
        if (GetMask(pos).obj && GetMask(pos).obj.transform.childCount > 0)
        {
            for (int i = 0; i < GetMask(pos).obj.transform.childCount; i++)
            {
                Destroy(GetMask(pos).obj.transform.GetChild(i).gameObject);
            }
        }

        // Only set to a value above -1 by the jelly cases of the mask-type switch further down.
        // That value then decides whether the second switch spawns a model.
        int modelIndex = -1;
        Int2 checkPos = new Int2(pos.x, pos.y);

        // Runs before any model below is parented under GetMask(pos).obj.
        CreateMaskDummy(pos);

        // The nested checks step checkPos from pos to its left, bottom, right and top neighbours
        // in that order. borderKit ends true only if IsBoundary is false for the cell and for all
        // four. For example, a cell at (3,3) with a boundary at (3,4) stops at the last check and
        // goes to CreateEdge.
        bool borderKit = false;
        if (!IsBoundary(checkPos))
        {
            checkPos.x--;
            if (!IsBoundary(checkPos))
            {
                checkPos.x++;
                checkPos.y--;
                if (!IsBoundary(checkPos))
                {
                    checkPos.y++;
                    checkPos.x++;
                    if (!IsBoundary(checkPos))
                    {
                        checkPos.x--;
                        checkPos.y++;
                        if (!IsBoundary(checkPos))
                        {
                            borderKit = true;
                        }
                    }
                }
            }
        }

        // Slightly enlarge borders on Android
        float scaleWidthMac = 1.0f;
        float scaleHeightMac = 1.0f;
        // On Android each axis is scaled by 1.02. Elsewhere it stays at 1.
        if (Application.platform == RuntimePlatform.Android)
        {
            scaleWidthMac = 1.02f;
            scaleHeightMac = 1.02f;
        }

        // An interior cell gets a single grid-cell model and no border pieces. Any other cell
        // takes the CreateEdge path.
        if (borderKit)
        {
            modelIndex = 57;
            Vector3 pos2 = IndexToWorld(pos);
            pos2.z += 0.1f;
            Vector3 vo = new Vector3(0, 0, 0.15f);
            // The spawn position is replaced on the next line. The model ends up at the cell
            // centre raised 0.15 on z.
            GameObject obj = Instantiate(gridCellModels[GetGridIndex(pos)], pos2, Quaternion.Euler(90, 90, 270)) as GameObject;
            obj.transform.position = IndexToWorld(pos) + vo;
            obj.transform.parent = GetMask(pos).obj.transform;
            modelIndex = -1;

            // Shared scaling rule: portrait and tall landscape screens get the same factor on all
            // three axes. Landscape screens with screenHeight at or below 700 * uiScale also
            // shrink z by 68/74, about 0.919. On a 640-pixel landscape screen with uiScale 1, z on
            // Android becomes 1.02 * 0.919 ≈ 0.937.
            if (isPortrait)
            {
                UI.VertexScale(obj.transform, scaleWidthMac, scaleHeightMac, scaleHeightMac);
            }
            else if (screenHeight <= 700 * uiScale)
            {
                UI.VertexScale(obj.transform, scaleWidthMac, scaleHeightMac, scaleHeightMac * (068f / 074f));
            }
            else
            {
                UI.VertexScale(obj.transform, scaleWidthMac, scaleHeightMac, scaleHeightMac);
            }
        }
        else
        {
            CreateEdge(pos);
        }

        // Rescales the models of candies whose modifier is one of these five kinds so they match
        // the cell size used this frame.
        if (GetCandy(pos).modifier == CandyModifier.Meringe || GetCandy(pos).modifier == CandyModifier.Meringe2 || GetCandy(pos).modifier == CandyModifier.Meringe3 || GetCandy(pos).modifier == CandyModifier.MetalWall || GetCandy(pos).modifier == CandyModifier.SugarCube)
        {
            if (GetCandy(pos).obj != null && GetCandy(pos).obj.transform.childCount > 0)
            {
                // Unlike the other size checks, this one reads Screen.height directly and does not
                // look at isPortrait.
                if (Screen.height <= 700 * uiScale)
                {
                    // Each factor is the target scale divided by the scale recorded in the candy's
                    // vertexScale. A repeat call with the same target therefore passes 1 on every
                    // axis. For example, a recorded (1,1,1) with Android target 1.02 passes 1.02;
                    // once 1.02 is recorded, the next call passes 1.
                    UI.VertexScale(GetCandy(pos).obj.transform.GetChild(0), scaleWidthMac / GetCandy(pos).vertexScale.x, scaleHeightMac / GetCandy(pos).vertexScale.y, scaleHeightMac * (68f / 74f) / GetCandy(pos).vertexScale.z);
                    if (GetCandy(pos).obj.transform.GetChild(0).childCount > 0)
                    {
                        // The grandchildren use the same divisor. vertexScale is only overwritten
                        // after this loop, so moving that assignment above the loop would change
                        // every factor here.
                        for (int i = 0; i < GetCandy(pos).obj.transform.GetChild(0).childCount; i++)
                        {
                            UI.VertexScale(GetCandy(pos).obj.transform.GetChild(0).GetChild(i), scaleWidthMac / GetCandy(pos).vertexScale.x, scaleHeightMac / GetCandy(pos).vertexScale.y, scaleHeightMac * (68f / 74f) / GetCandy(pos).vertexScale.z);
                        }
                    }
                    // 0.9189189 is the value of 68/74, so the recorded z matches the factor
                    // applied above.
                    GetCandy(pos).vertexScale = new Vector3(scaleWidthMac, scaleHeightMac, 0.9189189f * scaleHeightMac);
                }
                else
                {
                    // Same division by the recorded vertexScale, with no z reduction on taller
                    // screens.
                    UI.VertexScale(GetCandy(pos).obj.transform.GetChild(0), scaleWidthMac / GetCandy(pos).vertexScale.x, scaleHeightMac / GetCandy(pos).vertexScale.y, scaleHeightMac / GetCandy(pos).vertexScale.z);
                    if (GetCandy(pos).obj.transform.GetChild(0).childCount > 0)
                    {
                        for (int i = 0; i < GetCandy(pos).obj.transform.GetChild(0).childCount; i++)
                        {
                            UI.VertexScale(GetCandy(pos).obj.transform.GetChild(0).GetChild(i), scaleWidthMac / GetCandy(pos).vertexScale.x, scaleHeightMac / GetCandy(pos).vertexScale.y, scaleHeightMac / GetCandy(pos).vertexScale.z);
                        }
                    }
                    GetCandy(pos).vertexScale = new Vector3(scaleWidthMac, scaleHeightMac, scaleHeightMac);
                }
            }
        }

        // A highlighted cell gets an extra model from gridModels2[22], placed 0.16 below the cell
        // centre on z.
        if (GetMask(pos).isHighlighted)
        {
            Vector3 vo = new Vector3(0, 0, -0.16f);
            Vector3 pos2 = IndexToWorld(pos);
            pos2.z += 0.1f;
            GameObject obj = Instantiate(gridModels2[22], pos2, Quaternion.Euler(90, 90, 270)) as GameObject;
            obj.transform.position = IndexToWorld(pos) + vo;
            obj.transform.parent = GetMask(pos).obj.transform;

            float scaleWidthMac2 = 1.0f;
            float scaleHeightMac2 = 1.0f;
            // On Android the x factor is 1.003 and the y and z factors are 1.004. They are passed
            // as scaleHeightMac2 first, then scaleWidthMac2.
            if (Application.platform == RuntimePlatform.Android)
            {
                scaleWidthMac2 = 1.004f;
                scaleHeightMac2 = 1.003f;
            }

            if (isPortrait)
            {
                UI.VertexScale(obj.transform, scaleHeightMac2, scaleWidthMac2, scaleWidthMac2);
            }
            else if (screenHeight <= 700 * uiScale)
            {
                UI.VertexScale(obj.transform, scaleHeightMac2, scaleWidthMac2, scaleWidthMac2 * (68f / 74f));
            }
            else
            {
                UI.VertexScale(obj.transform, scaleHeightMac2, scaleWidthMac2, scaleWidthMac2);
            }
        }

        // Maps jelly mask types to candy model indices: 52 for Jelly1 and IceJelly1, 53 for Jelly2
        // and IceJelly2. The boundary types and any type not listed leave modelIndex at -1, so the
        // second switch only runs for jelly cells.
        switch (GetMask(pos).type)
        {
            case MaskType.Jelly1:
                modelIndex = 52;
                break;
            case MaskType.Jelly2:
                modelIndex = 53;
                break;
            case MaskType.IceJelly1:
                modelIndex = 52;
                break;
            case MaskType.IceJelly2:
                modelIndex = 53;
                break;

            // A boundary cell gets a visible model only inside the level editor. It is spawned and
            // parented right here, and modelIndex is reset to -1 so nothing more is spawned for it
            // below.
            case MaskType.Boundary:
                if (isLevelEditor)
                {
                    modelIndex = 20;

                    GameObject obj = Instantiate(levelEditorModels[modelIndex], IndexToWorld(pos), Quaternion.Euler(0, 0, 0)) as GameObject;

                    Vector3 pos2 = IndexToWorld( pos );
                    pos2.z = 0.04f;
                    // The editor marker sits at a fixed z of 0.04 instead of an offset from the
                    // cell's world z.
                    obj.transform.position = pos2;
                    obj.transform.parent = GetMask(pos).obj.transform;

                    if( isPortrait ) 
                    {
                        obj.transform.localScale = new Vector3( 0.97f, 1.07f, 1 );
                    }
                    else
                    {
                        // Landscape corrects the marker for non-square cells. With cellSize (1.2,
                        // 1.0) the scale is (1.164, 0.97, 0.833). With square cells it is (0.97,
                        // 0.97, 1).
                        obj.transform.localScale = new Vector3( cellSize.x * 0.97f / cellSize.y, 0.97f, cellSize.y * 1.0f / cellSize.x );
                    }
                }
                modelIndex = -1;
                break;
                
            case MaskType.BoundaryFallThrough:
                {
                    modelIndex = -1;
                }
                break;
        }

        // z factor for jelly models on short landscape screens, applied in every jelly case below.
        float vertexScaleY = 0.92f;
        if (modelIndex > -1)
        {
            GameObject obj = null;
            Vector3 pos2 = IndexToWorld(pos);
            switch (GetMask(pos).type)
            {
                case MaskType.Jelly1:
                    // Jelly models use their own rotation and sit 0.1 higher on z. A highlighted
                    // Jelly1 is then lowered by 0.27, ending 0.17 below the centre.
                    obj = Instantiate(candyModels[modelIndex], IndexToWorld(pos), Quaternion.Euler(90, 180, 0)) as GameObject;
                    pos2.z += 0.1f;
                    if (GetMask(pos).isHighlighted)
                    {
                        pos2.z -= 0.27f;
                    }
                    if (!isPortrait && screenHeight <= 700 * uiScale)
                    {
                        UI.VertexScale(obj.transform, 1, 1, vertexScaleY);
                    }
                    break;
                case MaskType.Jelly2:
                    obj = Instantiate(candyModels[modelIndex], IndexToWorld(pos), Quaternion.Euler(90, 180, 0)) as GameObject;
                    pos2.z += 0.1f;
                    if (!isPortrait && screenHeight <= 700 * uiScale)
                    {
                        UI.VertexScale(obj.transform, 1, 1, vertexScaleY);
                    }
                    break;
                case MaskType.IceJelly1:
                    obj = Instantiate(candyModels[modelIndex], IndexToWorld(pos), Quaternion.Euler(90, 180, 0)) as GameObject;
                    pos2.z += 0.1f;
                    if (!isPortrait && screenHeight <= 700 * uiScale)
                    {
                        UI.VertexScale(obj.transform, 1, 1, vertexScaleY);
                    }
                    break;
                case MaskType.IceJelly2:
                    obj = Instantiate(candyModels[modelIndex], IndexToWorld(pos), Quaternion.Euler(90, 180, 0)) as GameObject;
                    pos2.z += 0.1f;
                    if (!isPortrait && screenHeight <= 700 * uiScale)
                    {
                        UI.VertexScale(obj.transform, 1, 1, vertexScaleY);
                    }
                    break;
                default:
                    obj = Instantiate(candyModels[modelIndex], IndexToWorld(pos), voQuat) as GameObject;
                    break;
            }

            // pos2 is applied after instantiation, so the z changes made in the cases above take
            // effect only here.
            obj.transform.position = pos2;
            obj.transform.parent = GetMask(pos).obj.transform;
        }

        // IsIce covers plain Ice and both ice-jelly types, so ice jellies get this ice model on
        // top of their jelly model. A highlighted cell's ice model is moved 1 lower on z.
        if (IsIce(pos))
        {
            modelIndex = 80;
            GameObject obj = Instantiate(candyModels[modelIndex], IndexToWorld(pos), voQuat) as GameObject;

            Vector3 pos2 = IndexToWorld(pos);
            if (GetMask(pos).isHighlighted)
            {
                pos2.z -= 1;
            }
            obj.transform.position = pos2;
            obj.transform.parent = GetMask(pos).obj.transform;
        }

        // Portal and exit markers are independent checks, so one cell can carry more than one of
        // them.
        if (GetMask(pos).isPortalAbove)
        {
            modelIndex = 54;
            GameObject obj = Instantiate(candyModels[modelIndex], IndexToWorld(pos), voQuat) as GameObject;
            obj.transform.position = IndexToWorld(pos);
            obj.transform.parent = GetMask(pos).obj.transform;
        }

        if (GetMask(pos).isPortalBelow)
        {
            modelIndex = 55;
            GameObject obj = Instantiate(candyModels[modelIndex], IndexToWorld(pos), voQuat) as GameObject;
            obj.transform.position = IndexToWorld(pos);
            obj.transform.parent = GetMask(pos).obj.transform;
        }

        // Exit markers are skipped on both boundary types even when isExit is set.
        if (GetMask(pos).isExit && GetMask(pos).type != MaskType.Boundary && GetMask(pos).type != MaskType.BoundaryFallThrough)
        {
            modelIndex = 56;
            GameObject obj = Instantiate(candyModels[modelIndex], IndexToWorld(pos), voQuat) as GameObject;
            obj.transform.position = IndexToWorld(pos);
            obj.transform.parent = GetMask(pos).obj.transform;
        }

        // The next five checks are editor-only spawn markers chosen by the combination of
        // canSpawnIngredients, canSpawnGobstoppers and canSpawnGobstoppers100. At most one of the
        // five fires. A cell with canSpawnGobstoppers100 together with either other flag gets none
        // of them.
        if (GetMask(pos).isSpawnPoint && !GetMask(pos).canSpawnIngredients && !GetMask(pos).canSpawnGobstoppers && !GetMask(pos).canSpawnGobstoppers100 && GetMask(pos).type != MaskType.Boundary && GetMask(pos).type != MaskType.BoundaryFallThrough && isLevelEditor)
        {
            modelIndex = 18;
            GameObject obj = Instantiate(levelEditorModels[modelIndex], IndexToWorld(pos), Quaternion.Euler(0, 0, 0)) as GameObject;
            obj.transform.position = IndexToWorld(pos);
            obj.transform.parent = GetMask(pos).obj.transform;
        }

        // Ingredients only: model 19.
        if (GetMask(pos).isSpawnPoint && GetMask(pos).canSpawnIngredients && !GetMask(pos).canSpawnGobstoppers && !GetMask(pos).canSpawnGobstoppers100 && GetMask(pos).type != MaskType.Boundary && GetMask(pos).type != MaskType.BoundaryFallThrough && isLevelEditor)
        {
            modelIndex = 19;
            GameObject obj = Instantiate(levelEditorModels[modelIndex], IndexToWorld(pos), Quaternion.Euler(0, 0, 0)) as GameObject;
            obj.transform.position = IndexToWorld(pos);
            obj.transform.parent = GetMask(pos).obj.transform;
        }

        // Gobstoppers only: model 28.
        if (GetMask(pos).isSpawnPoint && !GetMask(pos).canSpawnIngredients && GetMask(pos).canSpawnGobstoppers && !GetMask(pos).canSpawnGobstoppers100 && GetMask(pos).type != MaskType.Boundary && GetMask(pos).type != MaskType.BoundaryFallThrough && isLevelEditor)
        {
            modelIndex = 28;
            GameObject obj = Instantiate(levelEditorModels[modelIndex], IndexToWorld(pos), Quaternion.Euler(0, 0, 0)) as GameObject;
            obj.transform.position = IndexToWorld(pos);
            obj.transform.parent = GetMask(pos).obj.transform;
        }

        // Ingredients with gobstoppers: model 29.
        if (GetMask(pos).isSpawnPoint && GetMask(pos).canSpawnIngredients && GetMask(pos).canSpawnGobstoppers && !GetMask(pos).canSpawnGobstoppers100 && GetMask(pos).type != MaskType.Boundary && GetMask(pos).type != MaskType.BoundaryFallThrough && isLevelEditor)
        {
            modelIndex = 29;
            GameObject obj = Instantiate(levelEditorModels[modelIndex], IndexToWorld(pos), Quaternion.Euler(0, 0, 0)) as GameObject;
            obj.transform.position = IndexToWorld(pos);
            obj.transform.parent = GetMask(pos).obj.transform;
        }

        // Gobstoppers100 only: model 30.
        if (GetMask(pos).isSpawnPoint && !GetMask(pos).canSpawnIngredients && !GetMask(pos).canSpawnGobstoppers && GetMask(pos).canSpawnGobstoppers100 && GetMask(pos).type != MaskType.Boundary && GetMask(pos).type != MaskType.BoundaryFallThrough && isLevelEditor)
        {
            modelIndex = 30;
            GameObject obj = Instantiate(levelEditorModels[modelIndex], IndexToWorld(pos), Quaternion.Euler(0, 0, 0)) as GameObject;
            obj.transform.position = IndexToWorld(pos);
            obj.transform.parent = GetMask(pos).obj.transform;
        }

        // The cookie, egg, bomb and marshmallow checks do not look at canSpawnIngredients. They
        // add to any marker already spawned above, so a cookie spawner with no other flags gets
        // both model 18 and model 31.
        if (GetMask(pos).isSpawnPoint && GetMask(pos).canSpawnCookies && !GetMask(pos).canSpawnGobstoppers && !GetMask(pos).canSpawnGobstoppers100 && GetMask(pos).type != MaskType.Boundary && GetMask(pos).type != MaskType.BoundaryFallThrough && isLevelEditor)
        {
            modelIndex = 31;
            GameObject obj = Instantiate(levelEditorModels[modelIndex], IndexToWorld(pos), Quaternion.Euler(0, 0, 0)) as GameObject;
            obj.transform.position = IndexToWorld(pos);
            obj.transform.parent = GetMask(pos).obj.transform;
        }

        if (GetMask(pos).isSpawnPoint && GetMask(pos).canSpawnEggs && !GetMask(pos).canSpawnGobstoppers && !GetMask(pos).canSpawnGobstoppers100 && GetMask(pos).type != MaskType.Boundary && GetMask(pos).type != MaskType.BoundaryFallThrough && isLevelEditor)
        {
            modelIndex = 32;
            GameObject obj = Instantiate(levelEditorModels[modelIndex], IndexToWorld(pos), Quaternion.Euler(0, 0, 0)) as GameObject;
            obj.transform.position = IndexToWorld(pos);
            obj.transform.parent = GetMask(pos).obj.transform;
        }

        if (GetMask(pos).isSpawnPoint && GetMask(pos).canSpawnBombs && !GetMask(pos).canSpawnGobstoppers && !GetMask(pos).canSpawnGobstoppers100 && GetMask(pos).type != MaskType.Boundary && GetMask(pos).type != MaskType.BoundaryFallThrough && isLevelEditor)
        {
            modelIndex = 33;
            GameObject obj = Instantiate(levelEditorModels[modelIndex], IndexToWorld(pos), Quaternion.Euler(0, 0, 0)) as GameObject;
            obj.transform.position = IndexToWorld(pos);
            obj.transform.parent = GetMask(pos).obj.transform;
        }

        if (GetMask(pos).isSpawnPoint && GetMask(pos).canSpawnMarshmallows && !GetMask(pos).canSpawnGobstoppers && !GetMask(pos).canSpawnGobstoppers100 && GetMask(pos).type != MaskType.Boundary && GetMask(pos).type != MaskType.BoundaryFallThrough && isLevelEditor)
        {
            modelIndex = 34;
            GameObject obj = Instantiate(levelEditorModels[modelIndex], IndexToWorld(pos), Quaternion.Euler(0, 0, 0)) as GameObject;
            obj.transform.position = IndexToWorld(pos);
            obj.transform.parent = GetMask(pos).obj.transform;
        }
    }

    /// <summary>
    /// True for Ice, IceJelly1 and IceJelly2 mask types. Every other type gives false.
    /// </summary>
    public bool IsIce(Int2 pos)
    {
        bool isIce = false;
        switch (GetMask(pos).type)
        {
            case MaskType.Ice:
                isIce = true;
                break;
            case MaskType.IceJelly1:
                isIce = true;
                break;
            case MaskType.IceJelly2:
                isIce = true;
                break;
        }
        return isIce;
    }

    /// <summary>
    /// Shorthand for the overload with a z offset of 0.
    /// </summary>
    void SpawnBorderModel(Int2 pos, Int2 parentPos, int index)
    {
        SpawnBorderModel(pos, parentPos, index, 0);
    }

    /// <summary>
    /// Spawns gridModels2[index] at pos, raised 0.14 + zOffset on z, but parents it under the mask
    /// of parentPos. CreateEdge places pieces on neighbour cells this way, so rebuilding the owning
    /// cell removes them.
    /// </summary>
    void SpawnBorderModel(Int2 pos, Int2 parentPos, int index, float zOffset)
    {
        Quaternion temp;
        temp = Quaternion.Euler(90, 90, 270);

        Vector3 vo = new Vector3(0, 0, 0.14f + zOffset );
        GameObject obj = Instantiate(gridModels2[index], IndexToWorld(pos) + vo, temp) as GameObject;

        // Slightly enlarge borders on Android
        float scaleWidthMac = 1.0f;
        float scaleHeightMac = 1.0f;
        // Android border pieces get 1.01 per axis, slightly less than the 1.02 used for cell
        // models.
        if (Application.platform == RuntimePlatform.Android)
        {
            scaleWidthMac = 1.01f;
            scaleHeightMac = 1.01f;
        }

        // Same portrait / short-landscape rule as in CreateMaskModel: only landscape screens at or
        // below 700 * uiScale get the 68/74 z reduction.
        if( isPortrait )
        {
            UI.VertexScale(obj.transform, scaleWidthMac, scaleHeightMac, scaleHeightMac); 
        }
        else if (screenHeight <= 700 * uiScale)
        {
            UI.VertexScale(obj.transform, scaleWidthMac, scaleHeightMac, scaleHeightMac * (068f / 074f));
        }
        else
        {
            UI.VertexScale(obj.transform, scaleWidthMac, scaleHeightMac, scaleHeightMac);
        }
        obj.transform.parent = GetMask(parentPos).obj.transform;
    }

    /// <summary>
    /// The nested switch lists rows and columns 0 to 8. A position outside that range skips it with
    /// index 0.
    /// </summary>
    int GetGridIndex(Int2 pos)
    {
        int index = 0;
        switch (pos.y)
        {
            case 8: 
                switch (pos.x)
                {
                    case 0: index = 6; break;
                    case 1: index = 8; break;
                    case 2: index = 7; break;
                    case 3: index = 6; break;
                    case 4: index = 5; break;
                    case 5: index = 3; break;
                    case 6: index = 16; break;
                    case 7: index = 15; break;
                    case 8: index = 0; break;
                }
                break;
            case 7:
                switch (pos.x)
                {
                    case 0: index = 9; break;
                    case 1: index = 2; break;
                    case 2: index = 3; break;
                    case 3: index = 5; break;
                    case 4: index = 10; break;
                    case 5: index = 18; break;
                    case 6: index = 20; break;
                    case 7: index = 18; break;
                    case 8: index = 9; break;
                }
                break;
            case 6:
                switch (pos.x)
                {
                    case 0: index = 11; break;
                    case 1: index = 18; break;
                    case 2: index = 18; break;
                    case 3: index = 15; break;
                    case 4: index = 19; break;
                    case 5: index = 1; break;
                    case 6: index = 17; break;
                    case 7: index = 19; break;
                    case 8: index = 11; break;
                }
                break;
            case 5:
                switch (pos.x)
                {
                    case 0: index = 8; break;
                    case 1: index = 7; break;
                    case 2: index = 18; break;
                    case 3: index = 4; break;
                    case 4: index = 4; break;
                    case 5: index = 9; break;
                    case 6: index = 2; break;
                    case 7: index = 3; break;
                    case 8: index = 10; break;
                }
                break;
            case 4:
                switch (pos.x)
                {
                    case 0: index = 2; break;
                    case 1: index = 3; break;
                    case 2: index = 14; break;
                    case 3: index = 17; break;
                    case 4: index = 19; break;
                    case 5: index = 17; break;
                    case 6: index = 2; break;
                    case 7: index = 3; break;
                    case 8: index = 12; break;
                }
                break;
            case 3:
                switch (pos.x)
                {
                    case 0: index = 9; break;
                    case 1: index = 13; break;
                    case 2: index = 10; break;
                    case 3: index = 20; break;
                    case 4: index = 18; break;
                    case 5: index = 9; break;
                    case 6: index = 6; break;
                    case 7: index = 5; break;
                    case 8: index = 0; break;
                }
                break;
            case 2:
                switch (pos.x)
                {
                    case 0: index = 17; break;
                    case 1: index = 12; break;
                    case 2: index = 19; break;
                    case 3: index = 17; break;
                    case 4: index = 19; break;
                    case 5: index = 11; break;
                    case 6: index = 19; break;
                    case 7: index = 16; break;
                    case 8: index = 4; break;
                }
                break;
            case 1:
                switch (pos.x)
                {
                    case 0: index = 20; break;
                    case 1: index = 16; break;
                    case 2: index = 15; break;
                    case 3: index = 6; break;
                    case 4: index = 5; break;
                    case 5: index = 14; break;
                    case 6: index = 1; break;
                    case 7: index = 19; break;
                    case 8: index = 1; break;
                }
                break;

            case 0:
                switch (pos.x)
                {
                    case 0: index = 17; break;
                    case 1: index = 2; break;
                    case 2: index = 3; break;
                    case 3: index = 8; break;
                    case 4: index = 7; break;
                    case 5: index = 12; break;
                    case 6: index = 17; break;
                    case 7: index = 19; break;
                    case 8: index = 11; break;
                }
                break;

        }

        // The returned index is 21 for every position.
        index = 21;
        return index;
    }

    /// <summary>
    /// Spawns a border piece from gridModels, turned by theta around the first Euler axis, and
    /// parents it under parentPos's mask.
    /// </summary>
    void SpawnBorderModelOld(Int2 pos, Int2 parentPos, int index, float theta)
    {
        Quaternion temp;
        temp = Quaternion.Euler(theta + 90, 90, 270);

        Vector3 vo = new Vector3(0, 0, 0.15f);
        GameObject obj = Instantiate(gridModels[index], IndexToWorld(pos) + vo, temp) as GameObject;

        if( isPortrait )
        {
            // In portrait, a piece turned by plus or minus 90 swaps the cell's aspect ratio on x
            // and z. With cellSize (1.2, 1.0) the factors are (0.833, 1, 1.2). Any other angle
            // resets localScale to 1.
            if (Mathf.Abs(theta) == 90)
            {
                UI.VertexScale(obj.transform, cellSize.y * 1.0f / cellSize.x, 1, cellSize.x * 1.0f / cellSize.y);
            }
            else
            {
                obj.transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }
        else
        {
            // In landscape, z is scaled by 0.9189189 (68/74) whatever theta is.
            if (Mathf.Abs(theta) == 90)
            {
                UI.VertexScale(obj.transform, 1, 1, 0.9189189f);
            }
            else
            {
                UI.VertexScale(obj.transform, 1, 1, 0.9189189f);
            }
        }
        obj.transform.parent = GetMask(parentPos).obj.transform;
    }

    /// <summary>
    /// Draws the borders around pos. The nine flags hold IsBoundary(...) == false for the cell and
    /// for its eight neighbours, so a flag is true when that cell is not a boundary. A non-boundary
    /// cell gets curves, straight edges and a cell model. A boundary cell gets one piece chosen
    /// from its orthogonal neighbours.
    /// </summary>
    void CreateEdge(Int2 pos)
    {
        Int2 checkPos = new Int2(pos.x, pos.y);
        bool groupable = IsBoundary(checkPos) == false;

        checkPos.x = pos.x - 1;
        checkPos.y = pos.y;
        // Despite the name, leftIsBoundary is true when the left neighbour is not a boundary. The
        // same holds for the other seven neighbour flags.
        bool leftIsBoundary = IsBoundary(checkPos) == false;
        checkPos.x = pos.x + 1;
        checkPos.y = pos.y;
        bool rightIsBoundary = IsBoundary(checkPos) == false;
        checkPos.x = pos.x;
        checkPos.y = pos.y - 1;
        bool bottomIsBoundary = IsBoundary(checkPos) == false;
        checkPos.x = pos.x;
        checkPos.y = pos.y + 1;
        bool topIsBoundary = IsBoundary(checkPos) == false;

        checkPos.x = pos.x - 1;
        checkPos.y = pos.y - 1;
        bool leftBottomIsBoundary = IsBoundary(checkPos) == false;
        checkPos.x = pos.x + 1;
        checkPos.y = pos.y - 1;
        bool rightBottomIsBoundary = IsBoundary(checkPos) == false;
        checkPos.x = pos.x - 1;
        checkPos.y = pos.y + 1;
        bool leftTopIsBoundary = IsBoundary(checkPos) == false;
        checkPos.x = pos.x + 1;
        checkPos.y = pos.y + 1;
        bool rightTopIsBoundary = IsBoundary(checkPos) == false;

        int borderIndex = -1;
        if (groupable)
        {
            // Create curves - top right edge
            if (!rightTopIsBoundary && !topIsBoundary && !rightIsBoundary)
            {
                // A curve needs the diagonal and both adjacent neighbours to be boundaries. It is
                // placed on the diagonal cell but owned by pos.
                checkPos.x = pos.x + 1;
                checkPos.y = pos.y + 1;
                SpawnBorderModel(checkPos, pos, 0);
            }

            // Create curves - top left edge
            if (!leftTopIsBoundary && !topIsBoundary && !leftIsBoundary)
            {
                checkPos.x = pos.x - 1;
                checkPos.y = pos.y + 1;
                SpawnBorderModel(checkPos, pos, 1);
            }

            // Create curves - bottom right edge
            if (!rightBottomIsBoundary && !bottomIsBoundary && !rightIsBoundary)
            {
                checkPos.x = pos.x + 1;
                checkPos.y = pos.y - 1;
                SpawnBorderModel(checkPos, pos, 2);
            }

            // Create curves - bottom left edge
            if (!leftBottomIsBoundary && !bottomIsBoundary && !leftIsBoundary)
            {
                checkPos.x = pos.x - 1;
                checkPos.y = pos.y - 1;
                SpawnBorderModel(checkPos, pos, 3);
            }

            // Create vertical edges - right
            if (!rightIsBoundary && !rightTopIsBoundary && !rightBottomIsBoundary)
            {
                // A straight edge needs the side neighbour and both of its diagonals to be
                // boundaries. Rows 1, 3, 5, 7 and 9 use model 5 instead of 4, so a cell at (2,3)
                // with a boundary column to its right gets model 5.
                checkPos.x = pos.x + 1;
                checkPos.y = pos.y;
                borderIndex = 4;
                if (pos.y == 1 || pos.y == 3 || pos.y == 5 || pos.y == 7 || pos.y == 9)
                {
                    borderIndex = 5;
                }
                SpawnBorderModel(checkPos, pos, borderIndex);
            }

            // Create vertical edges - left
            if (!leftIsBoundary && !leftTopIsBoundary && !leftBottomIsBoundary)
            {
                checkPos.x = pos.x - 1;
                checkPos.y = pos.y;
                // Left edges use model 11 on rows 2, 4, 7 and 9, otherwise model 10.
                borderIndex = 10;
                if (pos.y == 2 || pos.y == 4 || pos.y == 7 || pos.y == 9)
                {
                    borderIndex = 11;
                }
                SpawnBorderModel(checkPos, pos, borderIndex);
            }

            // Create horizontal edges - top
            if (!topIsBoundary && !leftTopIsBoundary && !rightTopIsBoundary)
            {
                checkPos.x = pos.x;
                checkPos.y = pos.y + 1;
                // Top edges use model 7 in columns 0, 3, 5 and 6, otherwise model 6.
                borderIndex = 6;
                if (pos.x == 0 || pos.x == 3 || pos.x == 5 || pos.x == 6)
                {
                    borderIndex = 7;
                }
                SpawnBorderModel(checkPos, pos, borderIndex);
            }

            // Create horizontal edges - bottom
            if (!bottomIsBoundary && !leftBottomIsBoundary && !rightBottomIsBoundary)
            {
                checkPos.x = pos.x;
                checkPos.y = pos.y - 1;
                // Bottom edges use model 9 in columns 1, 2, 4 and 7, otherwise model 8.
                borderIndex = 8;
                if( pos.x == 1 || pos.x == 2 || pos.x == 4 || pos.x == 7)
                {
                    borderIndex = 9;
                }
                SpawnBorderModel(checkPos, pos, borderIndex);
            }

            Vector3 pos2 = IndexToWorld(pos);
            pos2.z += 0.15f;

            // showGridCell is true when the cell is above row 1, is not an exit, has no portal
            // below, the cell directly beneath has type Boundary, and some cell further down the
            // column is neither Boundary nor BoundaryFallThrough. For example, pos (4,5) with
            // Boundary at rows 4 and 3 and Jelly1 at row 2 gives true.
            bool showGridCell = false;
            if( pos.y > 1 && GetMask(pos).isExit == false && GetMask(pos).isPortalBelow == false )
            {
                Int2 tempPos = new Int2(pos.x, pos.y -1);
                // This tests the mask type itself, not IsBoundary, so a BoundaryFallThrough cell
                // directly beneath leaves showGridCell false.
                if( GetMask(tempPos).type == MaskType.Boundary )
                {
                    for( int i = pos.y - 2; i >= 0; i-- )
                    {
                        tempPos = new Int2( pos.x, i );
                        if( GetMask(tempPos).type != MaskType.Boundary && GetMask(tempPos).type != MaskType.BoundaryFallThrough )
                        {
                            showGridCell = true;
                            break;
                        }
                    }
                }
            }

            // Slightly enlarge borders on Android
            float scaleWidthMac = 1.0f;
            // This scale is used on all three axes of the cell model.
            if (Application.platform == RuntimePlatform.Android)
            {
                scaleWidthMac = 1.02f;
            }
            // A false value takes the regular cell model from gridCellModels. A true value takes
            // gridModels2[23] instead. Both use the same position, rotation and scaling rule.
            if (showGridCell == false)
            {
                GameObject obj = Instantiate(gridCellModels[GetGridIndex(pos)], pos2, Quaternion.Euler(90, 90, 270)) as GameObject;
                if( isPortrait )
                {
                    UI.VertexScale(obj.transform, scaleWidthMac, scaleWidthMac, scaleWidthMac);
                }
                else if (screenHeight <= 700 * uiScale)
                {
                    UI.VertexScale(obj.transform, scaleWidthMac, scaleWidthMac, scaleWidthMac * (068f / 074f));
                }
                else
                {
                    UI.VertexScale(obj.transform, scaleWidthMac, scaleWidthMac, scaleWidthMac);
                }
                obj.transform.parent = GetMask(pos).obj.transform;
            }
            else
            {
                GameObject obj = Instantiate(gridModels2[23], pos2, Quaternion.Euler(90, 90, 270)) as GameObject;
                if (isPortrait)
                {
                    UI.VertexScale(obj.transform, scaleWidthMac, scaleWidthMac, scaleWidthMac);
                }
                else if (screenHeight <= 700 * uiScale)
                {
                    UI.VertexScale(obj.transform, scaleWidthMac, scaleWidthMac, scaleWidthMac * (068f / 074f));
                }
                else
                {
                    UI.VertexScale(obj.transform, scaleWidthMac, scaleWidthMac, scaleWidthMac);
                }
                obj.transform.parent = GetMask(pos).obj.transform;
            }
        }

        // For a boundary cell, one piece is spawned on the cell itself from the pattern of
        // non-boundary orthogonal neighbours. The nine patterns exclude each other. A cell with
        // one non-boundary neighbour, or with only left and right, or only top and bottom, gets no
        // piece.
        if (!groupable)
        {
            // Non-boundary left and bottom, boundary right and top: model 19.
            if (leftIsBoundary && bottomIsBoundary && !rightIsBoundary && !topIsBoundary)
            {
                SpawnBorderModel(pos, pos, 19);
            }

            if (rightIsBoundary && bottomIsBoundary && !leftIsBoundary && !topIsBoundary)
            {
                SpawnBorderModel(pos, pos, 18);
            }

            if (leftIsBoundary && topIsBoundary && !rightIsBoundary && !bottomIsBoundary)
            {
                SpawnBorderModel(pos, pos, 14);
            }

            if (rightIsBoundary && topIsBoundary && !leftIsBoundary && !bottomIsBoundary)
            {
                SpawnBorderModel(pos, pos, 12);
            }

            // Three non-boundary sides pick models 20, 15, 13 or 16, depending on which side is a
            // boundary.
            if (leftIsBoundary && rightIsBoundary && bottomIsBoundary && !topIsBoundary)
            {
                SpawnBorderModel(pos, pos, 20);
            }

            if (leftIsBoundary && rightIsBoundary && topIsBoundary && !bottomIsBoundary)
            {
                SpawnBorderModel(pos, pos, 15);
            }

            if (rightIsBoundary && topIsBoundary && bottomIsBoundary && !leftIsBoundary)
            {
                SpawnBorderModel(pos, pos, 13);
            }

            if (leftIsBoundary && topIsBoundary && bottomIsBoundary && !rightIsBoundary)
            {
                SpawnBorderModel(pos, pos, 16);
            }

            // Non-boundary on all four sides: model 17.
            if (rightIsBoundary && topIsBoundary && bottomIsBoundary && leftIsBoundary)
            {
                SpawnBorderModel(pos, pos, 17);
            }
        }
    }
}
