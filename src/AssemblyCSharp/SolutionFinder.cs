/*
 * Runs a depth-first search over move sequences, one call at a time, for a caller that carries out
 * each move or rewind it returns. Begin seeds the root node and the route. CreateMove then
 * alternates between issuing MOVE or REWIND and returning START, and GetDirectionIndex gives the
 * direction for a MOVE. Routes are strings of direction digits, and each exhausted route is stored
 * so it is not entered again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AssemblyCSharp
{
    public static class SolutionFinder
    {
        public enum InputStatus
        {
            START,
            MOVE,
            REWIND,
            END,
        }
        private static InputStatus inputStatus = InputStatus.END;

        private class Node
        {
            public Node child;
            public Node parent;
            public Vector3 position;
            public Node(Vector3 position, Node parent)
            {
                this.position = position;
                this.parent = parent;
            }
        }
        private static Node currentNode = null;
        private static HashSet<string> routesTried;
        private static List<string> currentRoute;
        private static int directionIndex;

        public static void Begin()
        {
            // Sets the flip duration that Player.FlipPlayer counts against elapsed frame time to
            // one second.
            HexUtilities.FLIP_SPEED = 1;
            currentNode = new Node(Controller.players[0].transform.position, null);
            routesTried = new HashSet<string>();
            currentRoute = new List<string>();
            inputStatus = InputStatus.START;
        }

        public static InputStatus CreateMove()
        {
            if (inputStatus == InputStatus.START)
            {
                Dictionary<Player, bool[]> validMovesByPlayer = Controller.GetValidAdjacentHexes();

                // A direction is taken only if every player can move that way.
                bool[] validMovesInAllPlayers = new[] { true, true, true, true, true, true };
                foreach (KeyValuePair<Player, bool[]> validMoves in validMovesByPlayer)
                {
                    for (int direction = 0; direction < 6; direction++)
                    {
                        validMovesInAllPlayers[direction] &= validMoves.Value[direction];
                    }
                }

                // Directions are tried in order 0 to 5; this static index is what
                // GetDirectionIndex returns after a MOVE.
                for (directionIndex = 0; directionIndex < 6; directionIndex++)
                {
                    if (validMovesInAllPlayers[directionIndex] && !RouteAlreadyTried(currentRoute, directionIndex))
                    {
                        inputStatus = InputStatus.MOVE;

                        currentNode.child = new Node(Controller.players[0].transform.position, currentNode);
                        currentNode = currentNode.child;

                        currentRoute.Add(directionIndex + "");
                        return inputStatus;
                    }
                }

                // No untried direction is left, so the whole route is marked done; for example, at
                // route "20" the string "20" is stored, the route drops to "2", and later "2" + 0
                // is skipped as already tried.
                routesTried.Add(string.Join("", currentRoute.ToArray()));

                // Exhausting the root ends the search.
                if (currentNode.parent == null)
                {
                    inputStatus = InputStatus.END;
                    return inputStatus;
                }

                currentRoute = new List<string>(currentRoute);
                currentRoute.RemoveAt(currentRoute.Count - 1);

                currentNode = currentNode.parent;

                inputStatus = InputStatus.REWIND;
                return inputStatus;
            }
            else
            {
                // After a MOVE or REWIND the next call only resets to START and returns it, so
                // issuing calls alternate with idle ones.
                if (inputStatus == InputStatus.MOVE || inputStatus == InputStatus.REWIND)
                {
                    inputStatus = InputStatus.START;
                }
            }
            return inputStatus;
        }

        public static int GetDirectionIndex()
        {
            return directionIndex;
        }

        private static bool RouteAlreadyTried(List<string> currentRoute, int directionIndex)
        {
            string newRoute = string.Join("", currentRoute.ToArray()) + directionIndex;
            return routesTried.Contains(newRoute);
        }

        private static void DrawThickLine(Vector3 start, Vector3 end, Color color)
        {
            for (float y = -0.02f; y < 0.02f; y += 0.01f)
            {
                for (float x = -0.02f; x < 0.02f; x += 0.01f)
                {
                    Debug.DrawLine(start + new Vector3(y, 1, x), end + new Vector3(y, 1, x), color, Mathf.Infinity);
                }
            }
        }

        public static void RecordSolution()
        {
            Debug.Log("solution found: " + string.Join("", currentRoute.ToArray()));
        }
    }
}
