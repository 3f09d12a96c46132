/*
 * Turns a boolean array into comma-separated runs of the indexes that are true, scanning from the
 * highest index down so each run is written high to low, as in "3, 1-0". Make resets the shared
 * str and list and stores the array. ScanForPairs then groups consecutive true entries into
 * IdxPair runs, and MakeString formats them. Both private steps depend on that order and on the
 * fields Make sets.
 */
using System.Collections.Generic;

namespace LogStormStudio.Uc.ConfigGroups {
    class MakeGroupStr {

        bool[] probes;
        List<IdxPair> list;

        string str = "";

        public MakeGroupStr() {
            list = new List<IdxPair>();
        }

        public string Make(bool[] probes) {
            str = "";

            this.probes = probes;

            list.Clear();

            ScanForPairs();
            MakeString();

            return str;
        }

        private void ScanForPairs() {
            IdxPair idxPair = null;

            // Scanning downward makes start the higher index and stop the lower; [true, true,
            // false, true] gives the runs (3,3) then (1,0).
            for (int i = probes.Length - 1; i >= 0; i--) {
                if (probes[i]) {
                    if (idxPair == null) {
                        idxPair = new IdxPair();
                        idxPair.start = i;
                        idxPair.stop = idxPair.start;
                    }
                    else {
                        idxPair.stop = i;
                    }
                }
                else {
                    if (idxPair != null) {
                        list.Add(idxPair);
                        idxPair = null;
                    }
                }
            }

            // A run that reaches index 0 has no later false entry to close it, so it is added
            // here.
            if (idxPair != null) {
                list.Add(idxPair);
                idxPair = null;
            }    
        }

        private void MakeString() {

            for (int i = 0; i < list.Count; i++) {
                if (str.Length != 0) {
                    str = str + ", ";
                }

                str = str + list[i].start;

                // A single-index run prints just its number; a longer run prints start-stop.
                if (list[i].start != list[i].stop) {
                    str = str + "-";
                    str = str + list[i].stop;
                }
            
            }

        }

        private class IdxPair {
            public int start;
            public int stop;
        }
    }

}
