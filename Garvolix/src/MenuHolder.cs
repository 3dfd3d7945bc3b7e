/*
 * Keeps open menus in a list used as a stack, whose last element is the top, plus a
 * first-in-first-out queue of waiting menus. Push unfocuses the old top before focusing the new
 * one, and removing a menu refocuses whatever is then on top. SearchAndDestroy and Reset iterate
 * over copies, so exiting a menu that removes itself from the stack does not disturb the loop.
 */
using System;
using System.Collections.Generic;

public class MenuHolder
{
	private readonly List<BaseMenu> stack = new List<BaseMenu>();
	private readonly Queue<BaseMenu> queue = new Queue<BaseMenu>();

	public void RemoveFromStack(BaseMenu menu) {
		// Removing a menu below the top still calls Focus on the current top.
		if (stack.Contains(menu)) {
			stack.Remove(menu);
			if (!IsStackEmpty) {
				Peek().Focus();
			}
		}
	}
	
	public BaseMenu Pop() {
		BaseMenu baseMenu = null;
		if (!IsStackEmpty) {
			baseMenu = stack[stack.Count - 1];
			RemoveFromStack(baseMenu);
		}
		return baseMenu;
	}
	
	public void Push(BaseMenu menu) {
		if (!IsStackEmpty) {
			Peek().Unfocus();
		}
		stack.Add(menu);
		menu.Focus();
	}
	
	public BaseMenu Peek() {
		BaseMenu baseMenu = null;
		if (!IsStackEmpty) {
			baseMenu = stack[stack.Count - 1];
		}
		return baseMenu;
	}
	
	public int StackCount { 
		get { return stack.Count; } 
	}

	public bool IsStackEmpty { 
		get { return stack.Count < 1; }
	}

	public bool Contains(Predicate<BaseMenu> condition) {
		return (stack.Find(condition) != null);
	}
	
	public void Enqueue(BaseMenu menu) {
		queue.Enqueue(menu);
	}
	
	public BaseMenu Dequeue() {
		// Queue.Dequeue throws InvalidOperationException on an empty queue, so check IsQueueEmpty
		// first.
		return queue.Dequeue();
	}
	
	public int QueueCount {
		get { return queue.Count; }
	}
	
	public bool IsQueueEmpty {
		get { return queue.Count < 1; }
	}


	public void SearchAndDestroy(Type type) {

		if(StackCount>0) {
			BaseMenu[] array=new BaseMenu[StackCount];
			stack.CopyTo(array);
			for(int i=0;i<array.Length;i++) {
				if(array[i].GetType()==type) {
					array[i].ExitMenu();
				}
			}
		}

		if(QueueCount>0) {
			BaseMenu[] array=new BaseMenu[QueueCount];
			queue.CopyTo(array, 0);
			// Matching queued menus are destroyed, and the rest are re-enqueued in their original
			// order.
			queue.Clear();

			for(int i=0;i<array.Length;i++) {
				if(array[i].GetType()==type) {
					array[i].DestroySelf();
				} else {
					queue.Enqueue(array[i]);
				}
			}
		}
	}
	

	/**
     * Exit all existing menu (with stack) and emptying the queue.
     */
	public void Reset() {
		List<BaseMenu> toExit = new List<BaseMenu>(stack);
		for(int i = 0; i < toExit.Count; i++) {
			toExit[i].ExitMenu();
		}
		
		while(queue.Count > 0) {
			queue.Dequeue().DestroySelf();
		}
		
	}
}
