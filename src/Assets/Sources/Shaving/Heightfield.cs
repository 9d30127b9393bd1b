/*
 * Builds and deforms a grid mesh of width×height vertices laid over a target object's surface. The
 * first build raycasts each grid point once onto the restrict_to collider, storing hit points,
 * inward directions and texture coordinates. In normal mode the points come from a curved shell
 * aimed at the surround object; in bomb mode they come from a flat plane facing -z. Each update
 * then pushes vertices along those directions by heights sampled from the 512×512 field, and
 * recomputes normals. The two texel/position methods map between grid positions and the stored
 * texture coordinates.
 */
using Pathfinding.ClipperLib;
using UnityEngine;

namespace Shaving {
    public class Heightfield {
        MeshFilter mesh;
        GameObject surround;
        GameObject restrict_to;
        public Vect2i fieldsize = new Vect2i(512,512);
        /// <summary>
        /// Heights are indexed [x, y] over fieldsize, a grid separate from the vertex grid; each
        /// vertex reads one cell.
        /// </summary>
        public float[,] field;
        public int width;
        public int height;
        Vector3[] verts;
        Vector3[] normals;
        Vector2[] uvs;
        int[] triangles;
        Vector3[] surface_position;
        Vector3[] surface_normal;
        public Vector2[] surface_texel;
        /// <summary>
        /// Triangles are built only for columns from x_min to x_max-1, the middle half of the grid;
        /// with width 50 these bounds are 12 and 38.
        /// </summary>
        int x_min;
        int x_max;

        public Heightfield(MeshFilter mesh, GameObject surround, GameObject restrict_to, int width=50, int height=50) {
            this.mesh = mesh;
            this.surround = surround;
            this.restrict_to = restrict_to;
            this.width = width;
            this.height = height;
            x_min = Mathf.FloorToInt(0.25f*width);
            x_max = width - Mathf.FloorToInt(0.25f*width);


            // The mesh is cleared before new vertices are set. The dynamic build must run before
            // the static one, because the UVs read surface_position, which only the first dynamic
            // build fills.
            mesh.mesh.Clear();
            buildDynamicLists();
            buildStaticLists();
        }

        /// <summary>
        /// Zero right or bottom means the full width or height, so update() with no arguments
        /// rebuilds everything.
        /// </summary>
        public void update(int left=0, int top=0, int right=0, int bottom=0) {
            buildDynamicLists(left,top,right,bottom);
        }

        // Return texel of surface point closest to fieldpos
        public Vector2 fieldposToTexel(Vector2 pos) {
            // pos is read as a vertex-grid coordinate with y flipped. With width and height 50,
            // pos (10,0) reads index 49*50+10 = 2460.
            return surface_texel[(int)((height-1 - pos.y)*width + pos.x)];
        }

        // Return fieldpos of surface point closest to the given texel coord
        public Vect2i texelToFieldpos(Vector2 texel) {
            // Keeps the four nearest grid points, sorted by squared distance, but returns only the
            // nearest one. Only candidates closer than squared distance 50 are kept, and the last
            // row and column are skipped.
            Vect2i[] closest = new Vect2i[4];
            float[] closest_d = new float[] {50,50,50,50};
            // Find closest 4
            for(int y=0; y<height-1; y++) {
                for(int x=0; x<width-1; x++) {
                    int i = y*width + x;
                    Vector2 v = surface_texel[i];
                    float d = (v-texel).sqrMagnitude;
                    for(int sub_i=0; sub_i<4; sub_i++) {
                        // Insertion step: larger entries shift down one slot, so the arrays stay
                        // sorted nearest-first.
                        if(d < closest_d[sub_i]) {
                            for(int sub_j=3; sub_j>sub_i; sub_j--) {
                                closest[sub_j] = closest[sub_j-1];
                                closest_d[sub_j] = closest_d[sub_j-1];
                            }
                            closest[sub_i] = new Vect2i(x,y);
                            closest_d[sub_i] = d;
                            break;
                        }
                    }
                }
            }

            // Grid to field conversion with y flipped: with width 50, x 25 gives 25*512/50 = 256,
            // and y 10 gives 511 - 5120/50 = 409.
            return new Vect2i(
                Mathf.FloorToInt(closest[0].x * fieldsize.x / width),
                Mathf.FloorToInt((fieldsize.y-1) - closest[0].y * fieldsize.y / height)
            );
        }

        void buildDynamicLists(int left=0, int top=0, int right=0, int bottom=0) {
            // Rendering (Including deadspace)
            if(right==0) right = width;
            if(bottom==0) bottom = height;
            if(right > width) right = width;
            if(bottom > height) bottom = height;
            if(left < 0) left = 0;
            if(top < 0) top = 0;

            Vector3 o = new Vector3(-0.5f,-0.5f,0);
            Vector3 s = new Vector3(1.0f/width,1.0f/height,0);
            // The surface raycasts happen only on the first call; later calls reuse the stored
            // hits.
            if(verts == null) {
                verts = new Vector3[width*height];
                normals = new Vector3[width*height];
                surface_normal = new Vector3[width*height];
                surface_position = new Vector3[width*height];
                surface_texel = new Vector2[width*height];

                field = new float[fieldsize.x, fieldsize.y];

                for(int y=0; y<height; y++) {
                    for(int x=0; x<width; x++) {
                        int i = y*width + x;

                        Vector3 vertex;
                        if(!Shaving.bomb_mode) {
                            // The vertices form a scaled sphere patch of radius 400, halved on the
                            // y and z axes, with u and v each covering a range of π across the
                            // grid.
                            float u = 2.0707965f + (o.x + s.x*x)*Mathf.PI;
                            float v = (o.y + s.y*y)*Mathf.PI;
                            vertex = new Vector3(Mathf.Sin(u)*Mathf.Sin(v),Mathf.Cos(u)/2,Mathf.Sin(u)*Mathf.Cos(v)/2)*400;
                        } else {
                            // Bomb mode uses a plane at z 100 with spacing 3.2 by 1.8, mirrored so
                            // x grows as the index falls. With width 50, x index 0 gives 80 and x
                            // index 49 gives -76.8.
                            vertex = new Vector3((-x+width/2)*3.2f,(-y+height/2)*1.8f - height/10f,100);
                        }
                        if(!Shaving.bomb_mode)
                            surface_normal[i] = (surround.transform.position - vertex).normalized;
                        else
                            surface_normal[i] = new Vector3(0,0,-1);
                        Ray r = new Ray(vertex, surface_normal[i]);
                        RaycastHit h;
                        // Only hits on restrict_to get real texture coordinates. Other points are
                        // marked (-5,-5).
                        if(Physics.Raycast(r, out h) && h.collider.gameObject == restrict_to) {
                            surface_position[i] = h.point;
                            surface_texel[i] = h.textureCoord;
                        } else {
                            surface_position[i] = h.point;
                            surface_texel[i] = new Vector2(-5,-5); // Signifies outside the restrict zone
                        }
                    }
                }
            }


            for(int y=top; y<bottom; y++) {
                for(int x=left; x<right; x++) {
                    int i = y*width + x;

                    // Update vertex
                    float f = field[Mathf.FloorToInt((float)x/width*fieldsize.x), (fieldsize.y-1)-Mathf.FloorToInt((float)y/height*fieldsize.y)];
                    // The offset is 10 - 15f along the inward ray: f 0 sinks the vertex 10 units
                    // past the surface, f 2/3 leaves it on the surface, and f 1 raises it 5 units.
                    verts[i] = surface_position[i] - surface_normal[i] * (-10f + f * 15);
                }
            }

            for(int y=top; y<bottom; y++) {
                for(int x=left; x<right; x++) {
                    int i = y*width + x;

                    // Update normals
                    if(x==0 || x==width-1 || y==0 || y==height-1) {
                        normals[i] = new Vector3(0,0,1);
                        i++;
                    } else {
                        Vector3 normal;
                        Vector3 p0 = verts[y*width + x];
                        Vector3 p1 = verts[y*width + x+1];
                        Vector3 p2 = verts[(y+1)*width + x];
                        Vector3 p3 = verts[y*width + x-1];
                        Vector3 p4 = verts[(y-1)*width + x];
                        // The four face normals around the vertex, from its right, up, left and
                        // down neighbours, are summed and then normalised.
                        normal = Vector3.Cross(p1-p0, p2-p0).normalized + Vector3.Cross(p2-p0, p3-p0).normalized + Vector3.Cross(p3-p0, p4-p0).normalized + Vector3.Cross(p4-p0, p1-p0).normalized;
                        normals[i] = normal.normalized;
                    }
                }
            }

            // Only the requested rectangle changed, but the whole arrays are given back to the
            // mesh.
            mesh.mesh.vertices = verts;
            mesh.mesh.normals = normals;
        }

        void buildStaticLists() {
            uvs = new Vector2[width*height];
            // The array is sized for every grid cell (two triangles and six indices each), though
            // only the middle columns are filled.
            triangles = new int[((width-1)*(height-1))*6];

            for(int y=0; y<height; y++) {
                for(int x=0; x<width; x++) {
                    int i = y*width + x;
                    // In normal mode the second UV coordinate comes from the column index, not
                    // from the hit position.
                    if(!Shaving.bomb_mode)
                        uvs[i] = new Vector2(surface_position[i].x/100, x/100f);
                    else
                        uvs[i] = new Vector2(surface_position[i].x/100, surface_position[i].y/100);
                }
            }

            int j=0;
            for(int x=x_min; x<x_max-1; x++) {
                for(int y=0; y<height-1; y++) {
                    triangles[j++] = y*width + x;
                    triangles[j++] = y*width + x+1;
                    triangles[j++] = (y+1)*width + x;
                    triangles[j++] = y*width + x+1;
                    triangles[j++] = (y+1)*width + x+1;
                    triangles[j++] = (y+1)*width + x;
                }
            }

            mesh.mesh.triangles = triangles;
            mesh.mesh.uv = uvs;
        }
    }
}
