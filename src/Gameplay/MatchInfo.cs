/*
 * Keeps a match's leaderboard in two independent registries: one of SnakeController objects and
 * one of SnakeInfo records, each filled by its own Add method. Each ranking query sorts a fresh
 * copy by length, longest first. During that sort it writes a rank through SetRunk into every
 * alive entry, numbering alive snakes 1, 2, 3 in order and skipping dead ones. So reading the
 * standings also updates the stored ranks. The registries themselves keep their insertion order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gameplay
{
    public class MatchInfo
    {
        /// <summary>
        /// Created lazily by AddSnakes and null until the first add; the sorting methods treat null
        /// the same as an empty match.
        /// </summary>
        private List<SnakeController> snakes;

        private List<SnakeInfo> infos;
        
        public MatchInfo()
        {
            
        }

        /// <summary>
        /// Duplicates are not filtered, so adding the same controller twice gives it two places in
        /// every sorted list.
        /// </summary>
        public void AddSnakes(SnakeController snake)
        {
            if(snakes == null)
                snakes = new List<SnakeController>();
            
            snakes.Add(snake);
        }
        
        /// <summary>
        /// Get enabled snakes
        /// </summary>
        public List<SnakeController> GetAliveSnakes()
        {
            // Alive here means a non-null controller whose component is enabled, not
            // SnakeInfo.isAlive. The loop needs AddSnakes to have run, and the method returns null
            // rather than an empty list when nothing qualifies.
            var aliveSnakes = new List<SnakeController>();
            for (int i = 0; i < snakes.Count; i++)
            {
                if (snakes[i] != null && snakes[i].enabled)
                    aliveSnakes.Add(snakes[i]);
            }

            if(aliveSnakes.Count == 0)
                return null;
            return aliveSnakes;
        }

        public List<SnakeController> GetSortedSnakes()
        {
            return SortSnakesByLength();
        }
        
        /// <summary>
        /// Returns the 1-based position in the length order over all snakes, dead ones included. It
        /// returns 0 when the registry is empty or the snake is absent (IndexOf gives -1). Dead
        /// snakes take a slot here but get no rank from SortSnakesByLength, so the two can differ:
        /// with lengths 10 (dead) and 8 (alive), the alive snake is ranked 1 but this returns 2.
        /// </summary>
        public int GetSnakeRunk(SnakeController snake)
        {
            var sorted = SortSnakesByLength();
            if (sorted == null || sorted.Count == 0)
                return 0;
            return sorted.IndexOf(snake) + 1;
        }

        /// <summary>
        /// Get first place snake
        /// </summary>
        public SnakeController GetFirstSnake()
        {
            // sorted cannot be null after this check, because SortSnakesByLength applies the same
            // emptiness test.
            if (snakes == null || snakes.Count == 0)
                return null;
            var sorted = SortSnakesByLength();
            return sorted[0];
        }

        /// <summary>
        /// Get Top N snakes
        /// </summary>
        public List<SnakeController> GetTopSnakes(int top = 3)
        {
            // Asking for more snakes than are registered returns null instead of a shorter list; a
            // top of 0 or less gives an empty list.
            if (snakes == null || snakes.Count == 0 || top > snakes.Count)
                return null;
            List<SnakeController> result = new List<SnakeController>();
            List<SnakeController> sorted = SortSnakesByLength();

            for (int i = 0; i < top; i++)
            {
                result.Add(sorted[i]);
            }

            return result;
        }
      
        
        private List<SnakeController> SortSnakesByLength()
        {
            if (snakes == null || snakes.Count == 0)
                return null;
            
            // OrderByDescending is a stable sort into a new list, so equal lengths keep their
            // registration order and the snakes field is not reordered.
            List<SnakeController> result = snakes.OrderByDescending(s => s.SnakeInfo.length).ToList();

            var currentRunk = 1;
            
            for (int i = 0; i < result.Count; i++)
            {
                // Only alive snakes advance the counter: lengths 12, 9 (dead), 7 get ranks 1,
                // none, 2, and the dead entry keeps whatever rank it held before.
                if (result[i].SnakeInfo.isAlive)
                {
                    result[i].SnakeInfo.SetRunk(currentRunk);
                    currentRunk++;
                }
            }

            return result;
        }

        private List<SnakeController> SortSnakesByAlive()
        {
            if (snakes == null || snakes.Count == 0)
                return null;

            // true orders above false, so alive snakes come first and each group keeps its
            // registration order.
            List<SnakeController> result = snakes.OrderByDescending(s => s.SnakeInfo.isAlive).ToList();
            
            return result;
        }

        
        //Alive InfoMethods
        
        public void AddInfos(SnakeInfo info)
        {
            if(infos == null)
                infos = new List<SnakeInfo>();
            
            infos.Add(info);
        }
        
        /// <summary>
        /// Counts SnakeInfo.isAlive in the info registry, independent of the enabled flag that
        /// GetAliveSnakes checks on controllers.
        /// </summary>
        public int GetAliveSnakesCount()
        {
            var result = 0;

            if (infos == null)
                return result;

            for (int i = 0; i < infos.Count; i++)
            {
                if (infos[i].isAlive)
                    result++;
            }

            return result;
        }
        
        /// <summary>
        /// Same contract as GetAliveSnakes: it needs AddInfos to have run and returns null when
        /// none are alive.
        /// </summary>
        public List<SnakeInfo> GetAliveSnakesInfos()
        {
            var aliveSnakes = new List<SnakeInfo>();
            for (int i = 0; i < infos.Count; i++)
            {
                if (infos[i].isAlive)
                    aliveSnakes.Add(infos[i]);
            }
            
            if(aliveSnakes.Count == 0)
                return null;
            return aliveSnakes;
        } 
    
        public List<SnakeInfo> GetSortedInfos()
        {
            return SortInfosByLength();
        }
        
        /// <summary>
        /// The position by length, as GetSnakeRunk(SnakeController) gives it.
        /// </summary>
        public int GetSnakeRunk(SnakeInfo info)
        {
            // This local shadows the infos field; the field itself is only read here, never
            // reordered.
            List<SnakeInfo> infos = SortInfosByLength();
            if (infos == null || infos.Count == 0)
                return 0;
            return infos.IndexOf(info) + 1;
        }

        /// <summary>
        /// Get first place snake
        /// </summary>
        public SnakeInfo GetFirstSnakeInfo()
        {
            if (infos == null || infos.Count == 0)
                return null;
            var sorted = SortInfosByLength();
            return sorted[0];
        }

        /// <summary>
        /// Get Top N snakes
        /// </summary>
        public List<SnakeInfo> GetTopSnakesInfos(int top = 3)
        {
            if (infos == null || infos.Count == 0 || top > infos.Count)
                return null;
            List<SnakeInfo> result = new List<SnakeInfo>();
            List<SnakeInfo> sorted = GetAliveSnakesInfos();

            //если в списке больше TOP людей, все равно сортируем и выдаем ТОП людей
            if (sorted?.Count > top)
            {
                sorted = SortInfosByLength(sorted);
                
                sorted.RemoveRange(top, sorted.Count - top);
                
                return sorted;
            }
            else
            {
                // Otherwise the first top entries by length come from everyone, dead included, and
                // a stable sort then moves alive ones to the front. For top 3 with lengths 10
                // (dead), 8, 6 and 4 (all alive), the result is 8, 6, 10.
                sorted = SortInfosByLength();
                
                for (int i = 0; i < top; i++)
                {
                    result.Add(sorted[i]);
                }
                
                sorted = result.OrderByDescending(s => s.isAlive).ToList();
                
                return sorted;
            }
        }

        /// <summary>
        /// The sorted list is discarded; the call matters only for the SetRunk writes on alive
        /// infos.
        /// </summary>
        public void UpdateInfos()
        {
            SortInfosByLength();
        }

        private List<SnakeInfo> SortInfosByLength()
        {
            if (infos == null || infos.Count == 0)
                return null;
            
            List<SnakeInfo> result = infos.OrderByDescending(s => s.length).ToList();

            var currentRunk = 1;
            
            for (int i = 0; i < result.Count; i++)
            {
                if (result[i].isAlive)
                {
                    result[i].SetRunk(currentRunk);
                    currentRunk++;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Works like the parameterless overload but on the given list, which is copied by the sort
        /// rather than reordered.
        /// </summary>
        private List<SnakeInfo> SortInfosByLength(List<SnakeInfo> infos)
        {
            if (infos == null || infos.Count == 0)
                return null;
            
            List<SnakeInfo> result = infos.OrderByDescending(s => s.length).ToList();

            var currentRunk = 1;
            
            for (int i = 0; i < result.Count; i++)
            {
                if (result[i].isAlive)
                {
                    result[i].SetRunk(currentRunk);
                    currentRunk++;
                }
            }

            return result;
        }
        
        private List<SnakeInfo> SortSnakesInfosByAlive()
        {
            if (infos == null || infos.Count == 0)
                return null;

            List<SnakeInfo> result = infos.OrderByDescending(s => s.isAlive).ToList();
            
            return result;
        }
    }
}
