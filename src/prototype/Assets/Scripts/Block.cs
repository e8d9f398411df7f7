/*
 * Drives one city block: it keeps a building model whose height eases toward price / PRICE_HEIGHT
 * and whose gradient colours ease toward a target pair, and the model can dissolve and be swapped
 * for a random one. Awake creates the block's marker objects (a rent-control cube, a
 * protected-housing cylinder and a group of three small cylinders), and Update animates them from
 * public fields such as rentControlPrice, rentControlHeight, publicHousing and
 * antiSpeculationTurns. burst starts the dissolve. When its countdown in Update reaches zero on a
 * block that is not small, changeBuilding replaces the model. enable, disable and the collider
 * methods set the material and collider state, and changeBuilding carries that state over to each
 * new model.
 */
using UnityEngine;

public class Block : MonoBehaviour {
    public int row;
    public int col;
    /// <summary>
    /// Compared with PRESTIGE_SMALL: at or below it the block counts as small and stays at height
    /// 1, above it the height follows price.
    /// </summary>
    public float prestige;
    public float price;
    public float height;
    public bool owned;
    /// <summary>
    /// Divisor from price to target height; with 18, a price of 36 gives a height of 2.
    /// </summary>
    public float PRICE_HEIGHT;
    public int recovery;
    public bool cool;

    Material defaultMaterial;
    public GameObject building;
    public Renderer renderer;
    /// <summary>
    /// Each frame a gradient channel moves 1/COLOR_SPEED of its remaining gap, so with 14 a channel
    /// going from 0 to 1 first steps to about 0.071.
    /// </summary>
    float COLOR_SPEED = 14;
    Color targetColor; //Used for tweening
    Color gradientBottom;
    Color gradientTop;
    public float NATIVE_HEIGHT = 5f;
    public int frame;
    MeshCollider collider;
    BoxCollider boxCollider;
    Material buildingMaterial;
    Material dissolveMaterial;
    Material transparentMaterial;
    /// <summary>
    /// Frames left in the dissolve; while it is above zero Update leaves the target height
    /// unchanged.
    /// </summary>
    public int dissolveCounter;
    public int DISSOLVE_DURATION;

    public float RENT_HOVER;
    public bool small; //Prestige is lower than the small threshold, so either a house or a skyscraper should be used
    public float rentControlPrice;
    public GameObject rentControl;
    public float RENT_CONTROL_SCALE = 0.15f;
    public float rentControlHeight;
    public GameObject protectedHousing;
    public float protectedHousingHeight;
    public bool publicHousing;
    public GameObject antiSpeculation;
    public int antiSpeculationTurns;
    public float antiSpeculationOsc;
    float ANTISPECULATION_SCALE = 0.2f;
    public float HEIGHT_TWEEN;
    public float hotSpotDistance;
    public float boughtFor;
    public float coolAttraction;
    public blendShape oscillation;
    public float rnd;

    /// <summary>
    /// Render queue values applied in order to the new model's materials; with one entry, only the
    /// first material changes.
    /// </summary>
    protected int[] m_queues = { 2091 };

    public float PRESTIGE_SMALL = 3;
    /// <summary>
    /// Decides the new model's collider state and material in changeBuilding, and gates the colour
    /// easing in Update.
    /// </summary>
    public bool enabled;
	void Awake () {
        // Integer overload of Random.Range, so rnd is a whole number from 0 to 999.
        rnd = Random.Range(0, 1000);
        owned = false;
        height = 0.01f;
        price = 0;
        prestige = 0f;
        frame = 0;
        antiSpeculationOsc = 6;
        // Needs a child named Building; Find returns null without one, and reading gameObject then
        // throws.
        building = transform.Find("Building").gameObject;
        cool = false;
		
        antiSpeculationTurns = 0;
        publicHousing = false;

        dissolveCounter = 0;
        DISSOLVE_DURATION = 60;

        enabled = true;

        HEIGHT_TWEEN = 4f;
        rentControlPrice = 0;
        PRICE_HEIGHT = 18f;
        RENT_HOVER = 0.1f;


        renderer = building.GetComponent<Renderer>();
        // Materials are loaded by name from a Resources folder; Load returns null when no asset
        // matches.
        buildingMaterial = Resources.Load("gradientMaterial", typeof(Material)) as Material;
        dissolveMaterial = Resources.Load("dissolveMaterial", typeof(Material)) as Material;
        transparentMaterial = Resources.Load("transparentMaterial", typeof(Material)) as Material;

        // Sets only the target pair; the material reaches these colours through the easing in
        // Update.
        changeGradient(G.NEUTRAL_LIGHT, G.NEUTRAL);

        building.tag = "building"; 
        // The first model gets a mesh collider; changeBuilding may later switch it to a box
        // collider.
        collider = building.AddComponent<MeshCollider>();

        Material hoverMaterial = Resources.Load("ConflictMaterial", typeof(Material)) as Material;
        rentControl = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // The marker's collider is disabled, so it takes part in no collisions or raycasts; the
        // same is done for each marker below.
        rentControl.GetComponent<Collider>().enabled = false;
        rentControl.transform.localScale = new Vector3(RENT_CONTROL_SCALE, 1, RENT_CONTROL_SCALE);
        rentControl.SetActive(false);
        rentControl.GetComponent<Renderer>().material = hoverMaterial;

        protectedHousing = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        protectedHousing.GetComponent<Collider>().enabled = false;
        protectedHousing.GetComponent<Renderer>().material = hoverMaterial;
        protectedHousing.SetActive(false);

        // Empty parent for the three signs, so scaling it in Update scales the whole stack.
        antiSpeculation = new GameObject();
        for (int i = 0; i < 3; i++) {
            GameObject antiSpecSign = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            antiSpecSign.GetComponent<Collider>().enabled = false;
            antiSpecSign.GetComponent<Renderer>().material = hoverMaterial;
            antiSpecSign.transform.localScale = new Vector3(ANTISPECULATION_SCALE, ANTISPECULATION_SCALE, ANTISPECULATION_SCALE);
            // The signs stack at local y 0.2, 0.5 and 0.8 (0.2 + i × 0.3), since SetParent with
            // false keeps these values as local positions.
            antiSpecSign.transform.position = new Vector3(0, ANTISPECULATION_SCALE + i * ANTISPECULATION_SCALE * 1.5f, 0);
            antiSpecSign.transform.SetParent(antiSpeculation.transform,false);
            antiSpecSign.name = "o" + i;
            antiSpecSign.SetActive (false);
        }

    }
    /// <summary>
    /// Switches to the dissolve material and starts a DISSOLVE_DURATION-frame countdown (60 after
    /// Awake), which Update turns into _SliceAmount values.
    /// </summary>
    public void burst() {
        renderer.material = dissolveMaterial;
        dissolveCounter = DISSOLVE_DURATION;
    }

    /// <summary>
    /// Update eases the gradient colours only while enabled is true, so this also resumes the
    /// colour easing.
    /// </summary>
    public void enable() {
        enabled = true;
        renderer.material = buildingMaterial;
    }
    /// <summary>
    /// Along with the transparent material, this stops Update from easing the gradient colours.
    /// </summary>
    public void disable() {
        enabled = false;
        renderer.material = transparentMaterial;
    }

    /// <summary>
    /// Either field may be null until a model with that collider type has been created.
    /// </summary>
    public void enableCollider() {
        if(collider != null) collider.enabled = true;
        if(boxCollider != null) boxCollider.enabled = true;
    }
    public void disableCollider() {
        if(collider != null) collider.enabled = false;
        if(boxCollider != null) boxCollider.enabled = false;
    }
    /// <summary>
    /// The name argument is replaced in every branch: cool blocks use "weird", small ones "a0" to
    /// "a7" and the rest "b0" to "b12" (the integer upper bound of Random.Range is exclusive), and
    /// small is set to match.
    /// </summary>
    public void changeBuilding(string name = "") {
        if (cool) {
            name = "weird";
        } else if (prestige <= PRESTIGE_SMALL) {
            name = "a" + Random.Range(0, 8);
            small = true;
        } else {
            name = "b" + Random.Range(0, 13);
            small = false;
        }
        // Clones a scene object with that name; GameObject.Find returns null when no active object
        // matches, and Instantiate then throws.
        GameObject src = GameObject.Find(name);
        GameObject buildingCopy = Object.Instantiate(src);

        // The clone takes the old model's parent and place before the old model is destroyed.
        if (building != null) {
            buildingCopy.transform.parent = transform;
            buildingCopy.transform.position = building.transform.position;
            Destroy(building);
        }
        building = buildingCopy;
        building.tag = "building";
        //Small buildings need to have box colliders for optimziation
        if (small || cool) {
            // The collider type follows the model type, and the new collider starts in the state
            // held by enabled.
            if (collider != null) Destroy(building.GetComponent<MeshCollider>());
            boxCollider = building.AddComponent<BoxCollider>();
            boxCollider.enabled = enabled;
        } else {
            if (boxCollider != null) Destroy(building.GetComponent<BoxCollider>());
            collider = building.AddComponent<MeshCollider>();
            collider.enabled = enabled;

        }
        // Only cool models get the blendShape component that Update later drives from
        // coolAttraction.
        if (cool) {
            oscillation = building.AddComponent<blendShape>();
        }

        building.transform.position = transform.position;
        // A rotation of 0, 90, 180 or 270 degrees about Y.
        int r = Random.Range(0, 4) * 90;
        building.transform.rotation = Quaternion.Euler(0, r, 0);

        renderer = building.GetComponent<Renderer>();
        if (enabled) {
            renderer.material = buildingMaterial;
        } else {
            renderer.material = transparentMaterial;
        }

        Material[] materialList = renderer.materials;
        // The loop is bounded by both lengths, so models with more materials than m_queues entries
        // keep their other queues.
        for (int i = 0; i < materialList.Length && i < m_queues.Length; i++) {
            materialList[i].renderQueue = m_queues[i];
        }

        // Small and cool models restart from a y scale of 0.01 and grow to height 1 through the
        // easing in Update.
        if (small || cool) {
            height = 1;
            transform.localScale = new Vector3(transform.localScale.x, 0.01f, transform.localScale.z);
            renderer.material.SetFloat("_Scale", 1.22f);
        } else {
            renderer.material.SetFloat("_Scale", 0.24f);
        }
    }
	/// <summary>
	/// Each frame this sets the target height, eases the scale, runs any dissolve, eases the
	/// gradient colours, then animates the markers.
	/// </summary>
	void Update () {
        frame++;
        // The height is held while dissolving, so the model swap at the end can set its own
        // starting height.
        if (dissolveCounter <= 0) {
            if (prestige > PRESTIGE_SMALL && !cool) {
                height = price / PRICE_HEIGHT;
            } else {
                height = 1f;
            }
        }


        if (height != transform.localScale.y) {
            // Moves 1/HEIGHT_TWEEN of the gap each frame; with 4, a scale of 0.01 heading for 2
            // becomes about 0.51.
            float newHeight = transform.localScale.y + (height - transform.localScale.y) / HEIGHT_TWEEN;
            // Snaps straight to the target when the eased value is within 0.01 of zero.
            if (Mathf.Abs(newHeight) < 0.01f) {
                Vector3 newScale = new Vector3(transform.localScale.x, height, transform.localScale.z);
                transform.localScale = newScale;
            } else {
                Vector3 newScale = new Vector3(transform.localScale.x, newHeight, transform.localScale.z);
                transform.localScale = newScale;
            }
        }
        if (dissolveCounter > 0) {
            dissolveCounter--;
            // G.map takes the remaining count with the 0.4 to 1 range, and its result becomes the
            // shader's _SliceAmount.
            float f = G.map(dissolveCounter, DISSOLVE_DURATION, 0, 0.4f, 1f);
            renderer.material.SetFloat("_SliceAmount", f);
            // After the last frame a block that is not small swaps its model and regrows from a y
            // scale of 0.01; small blocks keep their model.
            if (dissolveCounter == 0 && !small) {
                changeBuilding();
                height = 1;
                transform.localScale = new Vector3(transform.localScale.x, 0.01f, transform.localScale.z);
            }
        }
        if (enabled) {
            Color currentBtm = renderer.material.GetColor("_Color1");
            Color currentTop = renderer.material.GetColor("_Color2");

            // Each channel eases toward the target and snaps once a step would be under 0.001, so
            // the colours eventually compare equal and the easing stops.
            if (currentBtm != gradientBottom) {
                float r = currentBtm.r + (gradientBottom.r - currentBtm.r) / COLOR_SPEED;
                float g = currentBtm.g + (gradientBottom.g - currentBtm.g) / COLOR_SPEED;
                float b = currentBtm.b + (gradientBottom.b - currentBtm.b) / COLOR_SPEED;
                if (Mathf.Abs(r - currentBtm.r) < 0.001) r = gradientBottom.r;
                if (Mathf.Abs(g - currentBtm.g) < 0.001) g = gradientBottom.g;
                if (Mathf.Abs(b - currentBtm.b) < 0.001) b = gradientBottom.b;
                renderer.material.SetColor("_Color1", new Color(r, g, b));
            }

            if (currentTop != gradientTop) {
                float r = currentTop.r + (gradientTop.r - currentTop.r) / COLOR_SPEED;
                float g = currentTop.g + (gradientTop.g - currentTop.g) / COLOR_SPEED;
                float b = currentTop.b + (gradientTop.b - currentTop.b) / COLOR_SPEED;
                if (Mathf.Abs(r - currentTop.r) < 0.001) r = gradientTop.r;
                if (Mathf.Abs(g - currentTop.g) < 0.001) g = gradientTop.g;
                if (Mathf.Abs(b - currentTop.b) < 0.001) b = gradientTop.b;
                renderer.material.SetColor("_Color2", new Color(r, g, b));
            }
        }
        if (rentControlPrice > 0) {
            rentControl.SetActive(true);

            // While the cube is more than 0.01 from rentControlHeight, its height and its X/Z
            // width each move a quarter of the gap per frame, the width toward a value G.map
            // derives from price and rentControlPrice.
            if (Mathf.Abs(rentControlHeight - rentControl.transform.position.y) > 0.01) {
                float newScale = G.map(price, 0, rentControlPrice, 0, RENT_CONTROL_SCALE);

                float dsx = (newScale - rentControl.transform.localScale.x) / 4;
                float dsz = (newScale - rentControl.transform.localScale.z) / 4;
                float newHeight = rentControl.transform.position.y + (rentControlHeight - rentControl.transform.position.y) / 4;
                rentControl.transform.position = new Vector3(rentControl.transform.position.x, newHeight, rentControl.transform.position.z);
                rentControl.transform.localScale = new Vector3(rentControl.transform.localScale.x + dsx, rentControl.transform.localScale.y, rentControl.transform.localScale.z + dsz);
            } else {
                // Once in place, the width eases back toward RENT_CONTROL_SCALE and snaps, with y
                // scale 1, when within 0.01; the cube is then pinned over the block's X/Z.
                if (Mathf.Abs(rentControl.transform.localScale.x - RENT_CONTROL_SCALE) > 0.01f) {
                    float newScale = rentControl.transform.localScale.x - (rentControl.transform.localScale.x - RENT_CONTROL_SCALE) / 4;
                    rentControl.transform.localScale = new Vector3(newScale, rentControl.transform.localScale.y, newScale);
                } else {
                    rentControl.transform.localScale = new Vector3(RENT_CONTROL_SCALE, 1, RENT_CONTROL_SCALE);
                }
                rentControl.transform.position = new Vector3(transform.position.x, rentControlHeight, transform.position.z);
            }
        } else {
            rentControl.SetActive(false);
        }
        if (publicHousing && protectedHousing.activeSelf) {
            // A protectedHousingHeight of -1 marks a finished shrink and stops further easing.
            if (Mathf.Abs(protectedHousingHeight - protectedHousing.transform.localScale.y) > 0.01 && protectedHousingHeight != -1f) {
                // Eases by an eighth of the gap; when the result nears zero the cylinder is
                // hidden, which also skips this whole block on later frames.
                float newHeight = protectedHousing.transform.localScale.y + (protectedHousingHeight - protectedHousing.transform.localScale.y) / 8;
                if (Mathf.Abs(newHeight) < 0.01) {
                    protectedHousingHeight = -1;
                    protectedHousing.SetActive(false);
                }
                protectedHousing.transform.position = new Vector3(transform.position.x, newHeight / 2, transform.position.z);
                protectedHousing.transform.localScale = new Vector3(protectedHousing.transform.localScale.x, newHeight, protectedHousing.transform.localScale.z);
            } else {
                // Noise from time and the block's row and col shifts each axis by (f - 0.5) / 8,
                // roughly ±1/16, around a width of 1.2 and the model's rendered height plus 0.1.
                float f1 = Mathf.PerlinNoise((Time.time * 8), row * col);
                float f2 = Mathf.PerlinNoise(row + col, Time.time * 8);
                float f3 = Mathf.PerlinNoise(Time.time * 8, Time.time * 8);
                // This local height hides the field and holds the model's rendered size, not the
                // target height.
                float height = renderer.bounds.size.y;
                protectedHousing.transform.position = new Vector3(transform.position.x, height / 2, transform.position.z);
                protectedHousing.transform.localScale = new Vector3(1.2f + (f1 - 0.5f) / 8, height + 0.1f + (f2 - 0.5f) / 8, 1.2f + (f3 - 0.5f) / 8);

            }
        }
        if (antiSpeculationTurns > 0) {
            // The sign group sits at the model's X/Z at a Y equal to its rendered height, and its
            // scale eases by 1/20 of the gap toward 1 + |sin(3t)| / antiSpeculationOsc, which with
            // 6 swings between 1 and about 1.17.
            antiSpeculation.transform.position = new Vector3(building.transform.position.x, renderer.bounds.size.y, building.transform.position.z);
            float targetScale = 1f + Mathf.Abs(Mathf.Sin(Time.time * 3)) / antiSpeculationOsc;
            float newScale = antiSpeculation.transform.localScale.x + (targetScale - antiSpeculation.transform.localScale.x) / 20;
            antiSpeculation.transform.localScale = new Vector3(newScale, newScale, newScale);
        }
        if (cool && oscillation != null) {
            // Adds coolAttraction / 300 and coolAttraction / 200 to the two fields every frame, so
            // they keep growing while coolAttraction is nonzero.
            oscillation.a += coolAttraction / 300;
            oscillation.b += coolAttraction / 200;
        }
    }

	/// <summary>
	/// Stores only the targets; Update eases the material toward them while the block is enabled.
	/// </summary>
	public void changeGradient(Color bottom, Color top) {
		gradientTop = top;
		gradientBottom = bottom;
	}

	public void changeColor(float r, float g, float b) {
		targetColor = new Color(r, g, b);
	}
}
