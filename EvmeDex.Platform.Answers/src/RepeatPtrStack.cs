/*
 * Keeps a fixed-depth stack of up to four integer counters, one per nesting level, with
 * _topOfStack pointing at the innermost level and -1 meaning empty. Callers push a level, then
 * read, set, increment or decrement its counter either by level number or at the top. Out-of-range
 * levels are turned away by returning -1 or false rather than by throwing. BuildRptPtrStack
 * rebuilds the whole stack from an index array, and the copy constructor and Assign duplicate
 * another stack's state.
 */
namespace EvmeDex.Platform.Answers
{
    public class RepeatPtrStack
    {
		/// <summary>
		/// Index of the innermost level: -1 when empty, at most 3 when all four slots are in use.
		/// </summary>
		protected int _topOfStack;
		/// <summary>
		/// Counter for each level; Push and Pop zero the slot they enter or leave.
		/// </summary>
		protected int[] _repeatPtr = new int[4];

		public RepeatPtrStack()
        {
            this._topOfStack = -1;
            System.Array.Clear(this._repeatPtr, 0, 4);
        }

        public RepeatPtrStack(RepeatPtrStack other)
        {
            if(other != null)
            {
                this._topOfStack = other._topOfStack;
                // All four slots are copied, including any above the top, so the new stack matches
                // the source exactly.
                System.Array.Copy(other._repeatPtr, this._repeatPtr, 4);
            }
            else
            {
                this._topOfStack = -1;
                System.Array.Clear(this._repeatPtr, 0, 4);
            }
        }

        public void Assign(RepeatPtrStack other)
        {
            if(other != null)
            {
                this._topOfStack = other._topOfStack;
                System.Array.Copy(other._repeatPtr, this._repeatPtr, 4);
            }
            else
            {
                this._topOfStack = -1;
                System.Array.Clear(this._repeatPtr, 0, 4);
            }
        }

        public int GetTopOfStack()
        {
            return _topOfStack;
        }

        public int GetRepeatPtr(int stackLevel)
        {
            // Levels outside 0..3 yield -1, so GetTopRepeatPtr on an empty stack (top -1) returns
            // -1 instead of indexing the array.
            if(stackLevel >= 4 || stackLevel <= -1)
            {
				return -1;
			}

			return this._repeatPtr[stackLevel];
        }

        public int GetTopRepeatPtr()
        {
            return this.GetRepeatPtr(this.GetTopOfStack());
        }

        public bool SetRepeatPtr(int stackLevel, int ptr)
        {
            if(stackLevel < 4 && stackLevel > -1)
            {
                this._repeatPtr[stackLevel] = ptr;
                return true;
            }
            return false;
        }

        public bool SetTopRepeatPtr(int ptr)
        {
			return this.SetRepeatPtr(this.GetTopOfStack(), ptr);
        }

        public bool IncrementRepeatPtr(int stackLevel)
        {
            if(stackLevel < 4 && stackLevel > -1)
            {
                ++this._repeatPtr[stackLevel];
                return true;
            }
            return false;
        }

        public bool IncrementTopRepeatPtr()
        {
            return IncrementRepeatPtr(GetTopOfStack());
        }

        public bool DecrementRepeatPtr(int stackLevel)
        {
            if(stackLevel < 4 && stackLevel > -1)
            {
                --this._repeatPtr[stackLevel];
                return true;
            }
            return false;
        }

        public bool DecrementTopRepeatPtr()
        {
            return DecrementRepeatPtr(GetTopOfStack());
        }

        public bool Push()
        {
            // Depth is capped at four; a fifth push returns false and leaves the stack unchanged.
            if(this._topOfStack < 3)
            {
                ++this._topOfStack;
                this._repeatPtr[this._topOfStack] = 0;
                return true;
            }

            return false;
        }

        public bool Pop()
        {
            if(this._topOfStack > -1)
            {
                this._repeatPtr[this._topOfStack] = 0;
                --this._topOfStack;
                return true;
            }
            return false;
        }

        public bool IsRepeated()
        {
            if(this._topOfStack >= 0)
            {
                return true;
            }
            return false;
        }

        public static bool BuildRptPtrStack(RepeatPtrStack pRepStack, int[] plIndices)
        {
            while (pRepStack.Pop());

            // The index list ends at its first negative entry, which must lie inside the array;
            // e.g. {2, 0, -1} leaves top 1 with level 0 = 2 and level 1 = 0, while a list starting
            // with a negative leaves the stack empty.
            if (plIndices != null && plIndices[0] >= 0)
            {
                for (int i = 0; plIndices[i] >= 0; ++i)
                {
                    if (!pRepStack.Push())
                    {
						// More than four indices end here, with the first four already pushed.
						return false;
					}

					pRepStack.SetTopRepeatPtr(plIndices[i]);
                }
            }

            return true;
        }
    }
}
