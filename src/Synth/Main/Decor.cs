/*
 * Height and velocity grids for a rippling surface. pull raises a single cell, and each tick blurs
 * both grids into the temporary buffers, which are then swapped in.
 */
using UnityEngine;

namespace SoundTest {
	public class Decor {
		public float[,] height;
		public float[,] velocity;
		public float[,] height_temp;
		public float[,] velocity_temp;
		public Vect2i size;

		public Decor(Vect2i size) {
			this.size = size;
			height = new float[size.x, size.y];
			velocity = new float[size.x, size.y];
			height_temp = new float[size.x, size.y];
			velocity_temp = new float[size.x, size.y];
		}

		public void pull(Vect2i at) {
			height[at.x, at.y] = 4;
			velocity[at.x, at.y] = 0;
		}

		/// <summary>
		/// Moves each cell by its velocity, then pushes the velocity 0.1 toward zero height.
		/// </summary>
		public void spring() {
			for (int x = 0; x < size.x; x++) {
				for (int y = 0; y < size.y; y++) {
					height[x, y] += velocity[x, y];
					if (height[x,y] < 0) {
						velocity[x, y] += 0.1f;
					}
					if (height[x,y] > 0) {
						velocity[x, y] -= 0.1f;
					}
				}
			}
		}

		public void smooth() {
			for (int x = 0; x < size.x; x++) {
				for (int y = 0; y < size.y; y++) {
					float sum = 0;
					float v_sum = 0;
					for (int kx = -1; kx < 2; kx++) {
						for (int ky = -1; ky < 2; ky++) {
							// Edge cells sum fewer than nine neighbors but still divide by nine,
							// so their values shrink faster.
							if (x+kx >= 0 && x+kx < size.x && y+ky >= 0 && y+ky < size.y) {
								sum += height[x + kx, y + ky];
								v_sum += velocity[x + kx, y + ky];
							}
						}
					}
					// The new height keeps 10% of the cell and takes 90% of the 3x3 mean.
					height_temp[x, y] = (height[x,y] * 0.1f) + ((sum/9) * 0.9f);
					velocity_temp[x, y] = v_sum / 9;
				}
			}

			//pass temp buffers into main buffer
			float[,] sub = height_temp;
			height_temp = height;
			height = sub;
			sub = velocity_temp;
			velocity_temp = velocity;
			velocity = sub;
		}

		public void tick() {
			smooth();
		}
	}
}
