using UnityEngine;

namespace LANDAREL {
}
