/*
 * Builds a one-unit quad whose UVs scale with the transform's local scale divided by
 * _materialSize, so the texture repeats instead of stretching, and fills every vertex color with
 * one color. It also runs in edit mode and recomputes UVs whenever the transform changes.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
[ExecuteInEditMode]
public class TiledQuad : MonoBehaviour
{

    private Mesh _mesh;
    [SerializeField] public Vector2 _materialSize = new Vector2(1, 1);
    [SerializeField] private Color _color = Color.white;

    public Color color
    {
        get
        {
            return _color;
        }

        set
        {
            _color = value;
            SetColor();
        }
    }

    private void Awake()
    {
        _mesh = new Mesh();
        _mesh.vertices = new[]
        {
            new Vector3(-0.5f, -0.5f, 0.0f),
            new Vector3(0.5f, 0.5f, 0.0f),
            new Vector3(0.5f, -0.5f, 0.0f),
            new Vector3(-0.5f, 0.5f, 0.0f)
        };

        _mesh.triangles = new[]
        {
            0,1,2,
            1,0,3
        };

        // Sized to the four vertices so SetUVs and SetColor can fill the arrays in place.
        _mesh.uv = new Vector2[_mesh.vertices.Length];
        SetUVs();

        _mesh.colors = new Color[_mesh.vertices.Length];
        SetColor();

        GetComponent<MeshFilter>().mesh = _mesh;
    }

    private void Update()
    {
        // Clearing hasChanged means UVs are recomputed only after the next transform change.
        if(transform.hasChanged)
        {
            transform.hasChanged = false;
            SetUVs();
        }
    }

    private void OnDestroy()
    {
        // Destroy cannot be used outside play mode, so the editor uses DestroyImmediate.
        if(Application.isEditor)
        {
            DestroyImmediate(_mesh);
        }
        else
        {
            Destroy(_mesh);
        }
    }

    private void SetUVs()
    {
        Vector3 xform = transform.localScale;
        // A local scale of (4, 2) with a material size of (1, 1) gives UVs up to (4, 2): four
        // repeats across and two up.
        Vector2 uvLength = new Vector2(xform.x / _materialSize.x, xform.y / _materialSize.y);
        // Mesh.uv returns a copy, so it is edited and then assigned back.
        Vector2[] newUvs = _mesh.uv;
        newUvs[0] = Vector2.zero;
        newUvs[1] = new Vector2(uvLength.x, uvLength.y);
        newUvs[2] = new Vector2(uvLength.x, 0.0f);
        newUvs[3] = new Vector2(0.0f, uvLength.y);
        _mesh.uv = newUvs;
    }

    private void SetColor()
    {
        // The setter can run before Awake builds the mesh, and Awake then applies the stored
        // color.
        if(_mesh == null)
        {
            return;
        }

        Color[] newColor = _mesh.colors;
        for(int i = 0; i < _mesh.colors.Length; ++i)
        {
            newColor[i] = _color;
        }
        _mesh.colors = newColor;
    }
}
