/*
 * Places parked traffic cars along a track for numbered challenges, then releases or dissolves
 * them together. InitGroup records the lane and circuit settings and spawns a fixed layout chosen
 * by challenge type (1 to 10) and group (0 to 3); other numbers spawn nothing. Each car starts
 * with canDrive off and is kept in obstacles, so the expected order is InitGroup, then
 * InitObstacles to let the cars drive, then DissolveObstacles. Repeated InitGroup calls add to the
 * same list.
 */
using UnityEngine;
using System.Collections;

public class ObstaclesManager : MonoBehaviour {
	
	private GameObject obstacleTemplate;
	/// <summary>
	/// Holds the CarObstacle of every spawned car; nothing here removes entries.
	/// </summary>
	private ArrayList obstacles = new ArrayList();
	
	/// <summary>
	/// Pool of generic car prefabs loaded once in Awake; each spawn takes one out, so a model
	/// appears at most once per manager.
	/// </summary>
	private ArrayList availableGenericCars = new ArrayList();
	
	private bool invertedDrive;
	private bool circuit;
	
	void Awake () {
		this.obstacleTemplate = (GameObject)Resources.Load("Prefabs/Cars/Car_Obstacle");
		Object[] carPrefabs = Resources.LoadAll("Prefabs/Cars/Generic");
		foreach(object carPrefab in carPrefabs) {
			this.availableGenericCars.Add((GameObject)carPrefab);
		}
	}
	
	#region Initialization methods
	
	/// <summary>
	/// The flags are set before the switch because SpawnObstacle reads them while the layout is
	/// built.
	/// </summary>
	public void InitGroup(int challengeType, int groupNumber, bool hasInvertedDrive, bool isCircuit) {
		this.invertedDrive = hasInvertedDrive;
		this.circuit = isCircuit;
		switch(challengeType) {
			case 1:
				this.InitChallengeOne(groupNumber);
				break;
			case 2:
				this.InitChallengeTwo(groupNumber);
				break;
			case 3:
				this.InitChallengeThree(groupNumber);
				break;
			case 4:
				this.InitChallengeFour(groupNumber);
				break;
			case 5:
				this.InitChallengeFive(groupNumber);
				break;
			case 6:
				this.InitChallengeSix(groupNumber);
				break;
			case 7:
				this.InitChallengeSeven(groupNumber);
				break;
			case 8:
				this.InitChallengeEight(groupNumber);
				break;
			case 9:
				this.InitChallengeNine(groupNumber);
				break;
			case 10:
				this.InitChallengeTen(groupNumber);
				break;
		}
	}
	
	/// <summary>
	/// Challenges one and two place a single car, at 0 to 0.45 and at 0.5 to 0.95 of the layout,
	/// each group moving it 0.15 further along.
	/// </summary>
	private void InitChallengeOne(int groupNumber) {
		switch(groupNumber) {
			case 0:
				this.SpawnObstacle(0f, false);
				break;
			case 1:
				this.SpawnObstacle(0.15f, false);
				break;
			case 2:
				this.SpawnObstacle(0.3f, false);
				break;
			case 3:
				this.SpawnObstacle(0.45f, false);
				break;
		}
	}
	
	private void InitChallengeTwo(int groupNumber) {
		switch(groupNumber) {
			case 0:
				this.SpawnObstacle(0.5f, false);
				break;
			case 1:
				this.SpawnObstacle(0.65f, false);
				break;
			case 2:
				this.SpawnObstacle(0.8f, false);
				break;
			case 3:
				this.SpawnObstacle(0.95f, false);
				break;
		}
	}
	
	/// <summary>
	/// Two cars 0.5 apart; each group shifts both by 0.1.
	/// </summary>
	private void InitChallengeThree(int groupNumber) {
		switch(groupNumber) {
			case 0:
				this.SpawnObstacle(0f, false);
				this.SpawnObstacle(0.5f, false);
				break;
			case 1:
				this.SpawnObstacle(0.1f, false);
				this.SpawnObstacle(0.6f, false);
				break;
			case 2:
				this.SpawnObstacle(0.2f, false);
				this.SpawnObstacle(0.7f, false);
				break;
			case 3:
				this.SpawnObstacle(0.3f, false);
				this.SpawnObstacle(0.8f, false);
				break;
		}
	}
	
	/// <summary>
	/// Two cars 0.2 apart, shifted 0.1 per group.
	/// </summary>
	private void InitChallengeFour(int groupNumber) {
		switch(groupNumber) {
			case 0:
				this.SpawnObstacle(0.2f, false);
				this.SpawnObstacle(0.4f, false);
				break;
			case 1:
				this.SpawnObstacle(0.3f, false);
				this.SpawnObstacle(0.5f, false);
				break;
			case 2:
				this.SpawnObstacle(0.4f, false);
				this.SpawnObstacle(0.6f, false);
				break;
			case 3:
				this.SpawnObstacle(0.5f, false);
				this.SpawnObstacle(0.7f, false);
				break;
		}
	}
	
	/// <summary>
	/// From here on a true second argument spawns the car with reverse set; challenge five puts one
	/// reversed car 0.2 past two others.
	/// </summary>
	private void InitChallengeFive(int groupNumber) {
		switch(groupNumber) {
			case 0:
				this.SpawnObstacle(0f, false);
				this.SpawnObstacle(0.2f, false);
				this.SpawnObstacle(0.4f, true);
				break;
			case 1:
				this.SpawnObstacle(0.1f, false);
				this.SpawnObstacle(0.3f, false);
				this.SpawnObstacle(0.5f, true);
				break;
			case 2:
				this.SpawnObstacle(0.2f, false);
				this.SpawnObstacle(0.4f, false);
				this.SpawnObstacle(0.6f, true);
				break;
			case 3:
				this.SpawnObstacle(0.3f, false);
				this.SpawnObstacle(0.5f, false);
				this.SpawnObstacle(0.7f, true);
				break;
		}
	}
	
	private void InitChallengeSix(int groupNumber) {
		switch(groupNumber) {
			case 0:
				this.SpawnObstacle(0f, false);
				this.SpawnObstacle(0.4f, true);
				this.SpawnObstacle(0.7f, true);
				break;
			case 1:
				this.SpawnObstacle(0.1f, false);
				this.SpawnObstacle(0.5f, true);
				this.SpawnObstacle(0.8f, true);
				break;
			case 2:
				this.SpawnObstacle(0.2f, false);
				this.SpawnObstacle(0.6f, true);
				this.SpawnObstacle(0.9f, true);
				break;
			case 3:
				this.SpawnObstacle(0.3f, false);
				this.SpawnObstacle(0.7f, true);
				this.SpawnObstacle(1f, true);
				break;
		}
	}
	
	private void InitChallengeSeven(int groupNumber) {
		switch(groupNumber) {
			case 0:
				this.SpawnObstacle(0f, false);
				this.SpawnObstacle(0.2f, false);
				this.SpawnObstacle(0.3f, false);
				this.SpawnObstacle(0.6f, true);
				break;
			case 1:
				this.SpawnObstacle(0.1f, false);
				this.SpawnObstacle(0.3f, false);
				this.SpawnObstacle(0.4f, false);
				this.SpawnObstacle(0.7f, true);
				break;
			case 2:
				this.SpawnObstacle(0.2f, false);
				this.SpawnObstacle(0.4f, false);
				this.SpawnObstacle(0.5f, false);
				this.SpawnObstacle(0.8f, true);
				break;
			case 3:
				this.SpawnObstacle(0.3f, false);
				this.SpawnObstacle(0.5f, false);
				this.SpawnObstacle(0.6f, false);
				this.SpawnObstacle(0.9f, true);
				break;
		}
	}
	
	private void InitChallengeEight(int groupNumber) {
		switch(groupNumber) {
			case 0:
				this.SpawnObstacle(0f, false);
				this.SpawnObstacle(0.4f, false);
				this.SpawnObstacle(0.2f, true);
				this.SpawnObstacle(0.6f, true);
				break;
			case 1:
				this.SpawnObstacle(0.1f, false);
				this.SpawnObstacle(0.5f, false);
				this.SpawnObstacle(0.3f, true);
				this.SpawnObstacle(0.7f, true);
				break;
			case 2:
				this.SpawnObstacle(0.2f, false);
				this.SpawnObstacle(0.6f, false);
				this.SpawnObstacle(0.4f, true);
				this.SpawnObstacle(0.8f, true);
				break;
			case 3:
				this.SpawnObstacle(0.3f, false);
				this.SpawnObstacle(0.7f, false);
				this.SpawnObstacle(0.5f, true);
				this.SpawnObstacle(0.9f, true);
				break;
		}
	}
	
	/// <summary>
	/// Groups 0 and 1 share a layout shifted by 0.1, as do groups 2 and 3; the two pairs differ in
	/// spacing and in how many cars are reversed.
	/// </summary>
	private void InitChallengeNine(int groupNumber) {
		switch(groupNumber) {
			case 0:
				this.SpawnObstacle(0f, false);
				this.SpawnObstacle(0.1f, false);
				this.SpawnObstacle(0.3f, false);
				this.SpawnObstacle(0.5f, false);
				this.SpawnObstacle(0.7f, true);
				break;
			case 1:
				this.SpawnObstacle(0.1f, false);
				this.SpawnObstacle(0.2f, false);
				this.SpawnObstacle(0.4f, false);
				this.SpawnObstacle(0.6f, false);
				this.SpawnObstacle(0.8f, true);
				break;
			case 2:
				this.SpawnObstacle(0.2f, false);
				this.SpawnObstacle(0.3f, false);
				this.SpawnObstacle(0.8f, false);
				this.SpawnObstacle(0.1f, true);
				this.SpawnObstacle(0.5f, true);
				break;
			case 3:
				this.SpawnObstacle(0.3f, false);
				this.SpawnObstacle(0.4f, false);
				this.SpawnObstacle(0.9f, false);
				this.SpawnObstacle(0.2f, true);
				this.SpawnObstacle(0.6f, true);
				break;
		}
	}
	
	/// <summary>
	/// Same pairing as challenge nine: groups 1 and 3 shift groups 0 and 2 by 0.1, and the later
	/// pair has three reversed cars instead of two.
	/// </summary>
	private void InitChallengeTen(int groupNumber) {
		switch(groupNumber) {
			case 0:
				this.SpawnObstacle(0.3f, false);
				this.SpawnObstacle(0.7f, false);
				this.SpawnObstacle(0.9f, false);
				this.SpawnObstacle(0f, true);
				this.SpawnObstacle(0.2f, true);
				break;
			case 1:
				this.SpawnObstacle(0.4f, false);
				this.SpawnObstacle(0.8f, false);
				this.SpawnObstacle(1f, false);
				this.SpawnObstacle(0.1f, true);
				this.SpawnObstacle(0.3f, true);
				break;
			case 2:
				this.SpawnObstacle(0f, false);
				this.SpawnObstacle(0.3f, false);
				this.SpawnObstacle(0.2f, true);
				this.SpawnObstacle(0.4f, true);
				this.SpawnObstacle(0.7f, true);
				break;
			case 3:
				this.SpawnObstacle(0.1f, false);
				this.SpawnObstacle(0.4f, false);
				this.SpawnObstacle(0.3f, true);
				this.SpawnObstacle(0.5f, true);
				this.SpawnObstacle(0.8f, true);
				break;
		}
	}
	
	/// <summary>
	/// Creates a car from the obstacle template, gives it a random model and a position, and leaves
	/// it parked until InitObstacles.
	/// </summary>
	private void SpawnObstacle(float percent, bool reverse) {
		CarObstacle carObstacle = Instantiate(this.obstacleTemplate).GetComponent<CarObstacle>();
		carObstacle.canDrive = false;
		
		carObstacle.carModel = this.GetRandomTrafficModel();
		
		// Maps the 0 to 1 layout value into 0.15 to 0.85: 0 becomes 0.15, 0.5 stays 0.5, and 1
		// becomes 0.85.
		carObstacle.percent = 0.15f + percent * 0.7f;
		
		// The lane follows the driving side: Left with inverted drive, Right otherwise.
		if(this.invertedDrive) {
			carObstacle.lane = CarObstacle.Lane.Left;
		}
		else {
			carObstacle.lane = CarObstacle.Lane.Right;
		}
		
		// On a circuit every car sits in the Center lane and none is reversed, overriding both the
		// lane set above and the layout's reverse flag.
		if(this.circuit) {
			carObstacle.reverse = false;
			carObstacle.lane = CarObstacle.Lane.Center;
		}
		else {
			carObstacle.reverse = reverse;
		}
		
		this.obstacles.Add(carObstacle);
	}
	
	/// <summary>
	/// Draws without replacement: the chosen prefab is instantiated and removed from the pool, so
	/// each call needs at least one entry left, or the index access throws.
	/// </summary>
	private GameObject GetRandomTrafficModel() {
		int random = Random.Range(0, this.availableGenericCars.Count);
		GameObject current = Instantiate((GameObject)this.availableGenericCars[random]);
		this.availableGenericCars.RemoveAt(random);
		return current;
	}
	
	/// <summary>
	/// Lets every spawned car start driving; call it after all InitGroup calls for the run.
	/// </summary>
	public void InitObstacles() {
		foreach(CarObstacle obstacle in this.obstacles) {
			obstacle.canDrive = true;
		}
	}
	
	/// <summary>
	/// Calls Dissolve on each spawned car; the list keeps its entries afterwards.
	/// </summary>
	public void DissolveObstacles() {
		foreach(CarObstacle obstacle in this.obstacles) {
			obstacle.Dissolve();
		}
	}
	
	#endregion
}
