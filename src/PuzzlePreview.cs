/*
 * Builds the items of a scrolling animal preview for a puzzle area. GetAnimals fetches the area's
 * animals and moves the flagged one to the front. For each animal, CreateItem makes a wrapper at
 * the given x offset holding the paper, the animal clip and a small background. The first item's
 * paper size is kept in _sizeOfPaper, and every background is scaled to it through CalcScale.
 */
using System.Collections.Generic;
using UnityEngine;

public class PuzzlePreview : GameWithAnimalSelect
{
    private Vector2 _scale;

    protected override void Awake()
    {
        // Assigned before base.Awake, so code the base runs during Awake already sees this value.
        R.currentLevel = "PuzzlePreview";
        base.Awake();
    }

    protected override void LoadLevel(string objectName)
    {
        base.LoadLevel(objectName);
        R.appManager.LogPuzzlePreviewAnimalClicked(R.currentAnimal.Name);
    }

    protected override void CreateItem(AnimalBase ab, float xOffset)
    {
        GameObject wrapper = new GameObject ("wrap_" + ab.Name.ToLower ());
        wrapper.transform.position = new Vector3 (xOffset, 0, 0);
        MovieClipBehaviour mcb = CreatePaper (ab, wrapper);
        // Paper width comes from its clip, but the height is always 505 before the screen factor
        // scales both.
        Vector2 paperSize = new Vector2 (mcb.movieClip.width, 505.0f);
        paperSize *= R.interScreenScale;
        // Only the first item's size is stored, so later items with wider or narrower paper still
        // get backgrounds sized to the first.
        if (_sizeOfPaper == Vector2.zero) {
            _sizeOfPaper = paperSize;
        } 
        CreateAnimal (ab, wrapper, paperSize);
        CreateSmallBack (wrapper);
        if (_lstItems == null) {
            _lstItems = new List<GameObject> ();
        }
        _lstItems.Add (wrapper);
    }

    protected override void GetAnimals()
    {
        _lstAnimals = R.animals.GetAnimalsForPuzle (_area);
        AnimalBase first = null;
        // The break keeps the earliest flagged animal. Moving it to index 0 leaves the rest in
        // order, so [A, B, C] with C flagged becomes [C, A, B].
        foreach (AnimalBase ab in _lstAnimals) {
            if (ab.isFirstInArea == true) {
                first = ab;
                break;
            }
        }
        if (first != null) {
            _lstAnimals.Remove(first);
            _lstAnimals.Insert(0, first);
        }
    }

    protected override MovieClipBehaviour CreateAnimal(AnimalBase ab, GameObject wrapper, Vector2 paperSize)
    {
        GameObject goAnimal = new GameObject (ab.Name.ToLower ());
        goAnimal.transform.parent = wrapper.transform;
        goAnimal.transform.localPosition = new Vector3 (0, 0, 80f);
        MovieClipBehaviour mcb = goAnimal.AddComponent<MovieClipBehaviour> ();
        mcb.swf = string.Format("Flash/Animals/Storage/AnimalsStorage_{0}.swf", ab.Name );
        RegisterForUnload (mcb.swf);
        mcb.symbolName = ab.Name;
        // Run once so the clip's source size can be read, then again after the scale settings
        // below change.
        mcb.Awake ();
        mcb.movieClip.stopAll ();
        var ani = mcb.movieClip;
        ani.name = ab.Name;
        Vector2 animalSize = ani.GetSourceSize ();
        // Animals only shrink, never grow. The smaller ratio is used on both axes to keep the
        // aspect ratio: paper 400x505 and animal 500x300 give 0.72 and about 1.52, so 0.72 is
        // used.
        if (animalSize.x > paperSize.x || animalSize.y > paperSize.y) {
            float xScale = paperSize.x * 0.9f / animalSize.x;
            float yScale = paperSize.y * 0.9f / animalSize.y;
            if (xScale > yScale) {
                mcb.drawScale = new Vector2(yScale * R.scale, yScale * R.scale);
            } else {
                mcb.drawScale = new Vector2(xScale * R.scale, xScale * R.scale);
            } 
        }
        mcb.calcOthoScale (mcocb.camera);
        mcb.Awake ();
        mcb.movieClip.stopAll ();

        return mcb;
    }

    private void CreateSmallBack(GameObject wrapper)
    {
        string symbolName = string.Empty;
        if (_area != AnimalBase.AreaENum.Polar) {
            symbolName = _area.ToString ().ToLower () + "_1";
        } else {
            symbolName = "polar";
        }
        GameObject go = new GameObject ("sBack");
        StaticMovieClipBehaviour smcb = go.AddComponent<StaticMovieClipBehaviour> ();
        smcb.transform.parent = wrapper.transform;
        smcb.swf = "Flash/Forest/backs with bush.swf";
        RegisterForUnload (smcb.swf);
        smcb.symbolName = symbolName;
        smcb.Awake ();
        // The axes are scaled independently, so the background may stretch.
        _scale = CalcScale(smcb.movieClip);
        smcb.drawScale = new Vector2 (_scale.x * R.scale, _scale.y * R.scale);
        smcb.calcOthoScale (mcocb.camera);
        smcb.Awake ();
        // Shifts the clip left and up by half its scaled size, with z 90 against the animal's 80.
        smcb.transform.localPosition = new Vector3 (-(smcb.movieClip.width * _scale.x * R.scale) / 2, smcb.movieClip.height * _scale.y  * R.scale / 2, 90f);
    }

    private Vector2 CalcScale(pumpkin.display.MovieClip mc)
    {
        // Paper 400x505 and clip 196x250 give (392/196, 497/250), which is (2, 1.988).
        return new Vector2((_sizeOfPaper.x - 8f)/mc.width, (_sizeOfPaper.y - 8f)/mc.height);
    }
    protected override void OnDestroy()
    {
        base.OnDestroy ();
    }
}
