/*
 * Builds world objects by hand the way a scene holds them and drives them with Runner frames or
 * seconds, then checks positions, counts of raised events and computed bounds. Objects whose setup
 * matters on wake are built inactive, have their private fields written through Set, and are only
 * then activated, so their Unity startup sees the finished setup. BuildTrack and AiPlane give the
 * track tests a track and a plane on it. The remaining tests each stand alone: map bounds, a
 * thermal, the exploder's pool reset, render bounds, a VectorUtil turn and the subdivision
 * navigator.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The world's jobs on scene objects built here as a level holds them: AI planes on tracks, the map bounds, a thermal,
	/// an exploder's pieces, render bounds, the subdivision regions' navigator and VectorUtil's turns.
	/// </summary>
	public class WorldTests : GameTest
	{
		static void Set(object o, string field, object value)
		{
			// GetField with Instance and NonPublic finds non-public fields of the runtime type
			// only; a renamed field makes GetField return null and SetValue throw, failing the
			// test at this line.
			o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);
		}

		/// <summary>A track with its control points as children, all in place before it wakes, as a scene loads it.</summary>
		static Track BuildTrack(params Vector3[] points)
		{
			var go = new GameObject("Track");
			// Kept inactive so the Track component does not wake until every control point is a
			// child in place; Unity delays Awake on an inactive object until it is activated.
			go.SetActive(false);
			var track = go.AddComponent<Track>();
			Set(track, "_betweenNodeCount", 3);
			for (int i = 0; i < points.Length; i++)
			{
				var point = new GameObject("Point" + i);
				point.transform.parent = go.transform;
				point.transform.position = points[i];
				point.AddComponent<TrackControlPoint>();
			}
			go.SetActive(true);
			return track;
		}

		/// <summary>An AI plane set on its track the way AirplanePrefabSpawner does, before its Start.</summary>
		static FollowTrackAI AiPlane(Track track, bool loop, int initialNode)
		{
			var plane = new GameObject("AirplaneAI");
			// The Rigidbody is added before the AI, and the parking test reads its velocity.
			plane.AddComponent<Rigidbody>();
			var ai = plane.AddComponent<FollowTrackAI>();
			ai.Init(track, loop, false, 0f, initialNode);
			return ai;
		}

		[Fact]
		public void AiPlaneStartedAtNodeTwoOfALoopedTrackStartsThereAndComesRoundToIt()
		{
			// Seven points 60° apart on a ring of radius 100 at height 200; i = 6 is 360°, so the
			// last point lands on the first and the ring closes. Point 2, at 120°, is (-50, 200,
			// 86.6).
			var points = Enumerable.Range(0, 7).Select(i => new Vector3(100f * Mathf.Cos(i * Mathf.PI / 3f), 200f, 100f * Mathf.Sin(i * Mathf.PI / 3f))).ToArray();
			// Spawned as a mission scene does once its planes are downloaded: the land plane's AI prefab.
			AppTests.Launch();
			var landPlane = Resources.Load<AirplaneData>("Data/Airplanes/LandPlane");
			landPlane.Request();
			// The land plane's data must be ready within 2 s before the spawner can use it.
			Assert.True(Runner.RunUntil(() => landPlane.IsReady, 2f));
			var spawner = new GameObject("Spawner");
			// The spawner stays inactive while its private fields are set, then wakes with all of
			// them in place.
			spawner.SetActive(false);
			var spawn = spawner.AddComponent<AirplanePrefabSpawner>();
			Set(spawn, "_track", BuildTrack(points));
			Set(spawn, "_loop", true);
			Set(spawn, "_initialNode", 2);
			Set(spawn, "_airplaneData", landPlane);
			spawner.SetActive(true);
			Runner.Frame();
			// GetComponentInParent searches the spawner and its ancestors, so the AI plane is
			// expected on that chain.
			var ai = spawner.GetComponentInParent<FollowTrackAI>();
			Assert.NotNull(ai);
			Assert.True(Vector3.Distance(ai.transform.position, points[2]) < 0.01f);

			// Point 5, opposite point 2, is 200 away, so moving past 150 proves the plane has left
			// its start; only then does coming back within 5 show it has gone round the loop.
			Assert.True(Runner.RunUntil(() => Vector3.Distance(ai.transform.position, points[2]) > 150f, 60f));
			Assert.True(Runner.RunUntil(() => Vector3.Distance(ai.transform.position, points[2]) < 5f, 90f));
		}

		[Fact]
		public void AiPlaneOnANonLoopedTrackParksAtItsEnd()
		{
			var end = new Vector3(50f, 100f, 300f);
			// An open track of four points; after 90 s the plane must sit within 2 of the last
			// point with a speed under 1.
			var ai = AiPlane(BuildTrack(new Vector3(0f, 100f, 0f), new Vector3(0f, 100f, 100f), new Vector3(50f, 100f, 200f), end), false, 0);

			Runner.RunSeconds(90f);
			Assert.True(Vector3.Distance(ai.transform.position, end) < 2f);
			Assert.True(ai.GetComponent<Rigidbody>().velocity.magnitude < 1f);
		}

		[Fact]
		public void LeavingTheMapBoundsRaisesOutOfBoundsAndComingBackRaisesBackToBounds()
		{
			var bounds = new GameObject("MapBounds").AddComponent<MapBounds>();
			// Centre zero and size 1000 give x from -500 to 500, so x = 600 is outside and x = 100
			// is back inside.
			Set(bounds, "_mapBounds", new Bounds(Vector3.zero, new Vector3(1000f, 500f, 1000f)));
			var plane = new GameObject("Airplane").transform;
			int outs = 0, backs = 0;
			bounds.EventOutOfBounds += () => outs++;
			bounds.EventBackToBounds += () => backs++;
			bounds.SetTarget(plane);

			Runner.Frames(2);
			plane.position = new Vector3(600f, 0f, 0f);
			Runner.Frames(3);
			// Each crossing must raise its event once, even though three frames pass on each side.
			Assert.Equal((1, 0), (outs, backs));
			plane.position = new Vector3(100f, 0f, 0f);
			Runner.Frames(3);
			Assert.Equal((1, 1), (outs, backs));
		}

		[Fact]
		public void ThermalLiftsTheBodyTaggedAirplaneBodyAndNotAnother()
		{
			var currents = new GameObject("AirCurrents").AddComponent<PushUpAirCurrents>();
			var thermalObject = new GameObject("Thermal");
			thermalObject.transform.parent = currents.transform;
			thermalObject.transform.position = new Vector3(0f, 100f, 0f);
			var area = thermalObject.AddComponent<BoxCollider>();
			area.isTrigger = true;
			// The trigger spans -50 to 50 in x and z and 50 to 150 in y, so both bodies start
			// inside it and differ only by tag.
			area.size = new Vector3(100f, 100f, 100f);
			var thermal = thermalObject.AddComponent<PushUpAirTrigger>();
			Set(thermal, "_force", 10f);
			int entered = 0;
			thermal.EventEnterAirCurrent += () => entered++;

			Transform Body(string name, string tag, float x)
			{
				var root = new GameObject(name);
				root.transform.position = new Vector3(x, 100f, 0f);
				root.AddComponent<Rigidbody>().useGravity = false;
				var body = new GameObject("Body") { tag = tag };
				body.transform.parent = root.transform;
				body.transform.localPosition = Vector3.zero;
				// The tag and the collider sit on a child, while the Rigidbody without gravity
				// sits on the root that moves.
				body.AddComponent<BoxCollider>().size = new Vector3(10f, 3f, 10f);
				return root.transform;
			}
			var plane = Body("Airplane", "AirplaneBody", -20f);
			var other = Body("Balloon", "Untagged", 20f);

			Runner.RunSeconds(2f);
			// A rise of about 20 in 2 s fits a steady upward acceleration of 10: 0.5 × 10 × 2² =
			// 20, taking y to 120.
			Assert.InRange(plane.position.y, 118f, 122f);
			// The untagged body must not move to three decimals, and the thermal's enter event
			// must fire only once, for the plane.
			Assert.Equal(100f, other.position.y, 3);
			Assert.Equal(1, entered);
		}

		[Fact]
		public void PoolResetPutsBackPiecesHiddenByTheShowChanceOrSentAfterThePlane()
		{
			// Runs the same setup with the piece not following and then following the plane's
			// direction.
			foreach (var follow in new[] { false, true })
			{
				var exploderObject = new GameObject("Exploder");
				exploderObject.SetActive(false);
				exploderObject.transform.parent = new GameObject("Plane").AddComponent<Rigidbody>().transform;
				var exploder = exploderObject.AddComponent<Exploder>();
				Set(exploder, "_toFollowAirplaneDirection", follow);
				var piece = new GameObject("Piece");
				piece.transform.parent = exploderObject.transform;
				piece.transform.localPosition = new Vector3(1f, 2f, 3f);
				piece.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
				piece.AddComponent<Rigidbody>();
				// A show chance of 0 hides every piece that does not follow the plane.
				exploderObject.SetActive(true);
				Runner.RunSeconds(0.5f);

				// For both modes, the reset must restore the piece's original local position and
				// rotation and make it active again.
				exploder.PoolReset(null);
				Assert.Equal(new Vector3(1f, 2f, 3f), piece.transform.localPosition);
				Assert.True(piece.transform.localRotation == Quaternion.Euler(0f, 90f, 0f));
				Assert.True(piece.activeSelf);
			}
		}

		[Fact]
		public void BoundsOfAnObjectWhoseRenderersAreOnItsChildrenCoverOnlyThem()
		{
			var root = new GameObject("Prop");
			foreach (var x in new[] { 100f, 110f })
			{
				var part = new GameObject("Part");
				part.transform.parent = root.transform;
				part.transform.position = new Vector3(x, 50f, 0f);
				// Each renderer spans 2 around its part, so the union runs from 99 to 111 in x;
				// the root at the origin has no renderer and adds nothing.
				part.AddComponent<MeshRenderer>().localBounds = new Bounds(Vector3.zero, Vector3.one * 2f);
			}

			var bounds = GameObjectUtil.FindGameObjectBounds(root);
			Assert.Equal(new Vector3(99f, 49f, -1f), bounds.min);
			Assert.Equal(new Vector3(111f, 51f, 1f), bounds.max);
		}

		[Fact]
		public void VectorUtilTurnsForwardAQuarterAboutYToRightAsTheEngineDoes()
		{
			// Quaternion.AngleAxis(90, Vector3.up) * Vector3.forward is Vector3.right, as RotateZ takes right to up.
			var v = Vector3.forward;
			// A quarter turn in radians, with the result compared within 1e-5.
			VectorUtil.RotateY(ref v, Mathf.PI / 2f);
			Assert.True(Vector3.Distance(Vector3.right, v) < 1e-5f);
		}

		[Fact]
		public void ComingBackFromAGapIntoTheSameRegionRaisesRegionsChanged()
		{
			var data = ScriptableObject.CreateInstance<SpaceSubdivisionData>();
			// Size 220 gives x from -110 to 110; regions of width 100 centred at -55 and 55 cover
			// -105 to -5 and 5 to 105, leaving a gap from -5 to 5 that holds x = 0.
			data.Bounds = new Bounds(Vector3.zero, new Vector3(220f, 100f, 100f));
			(data.RegionsX, data.RegionsZ) = (2, 1);
			data.Regions = new[] { -55f, 55f }.Select(x => new SpaceSubdivisionData.SubdivisionRegion(new Bounds(new Vector3(x, 0f, 0f), Vector3.one * 100f))).ToList();
			var navigator = new SpaceSubdivisionNavigator(data);
			int changes = 0;
			navigator.EventRegionsChanged += () => changes++;

			navigator.UpdateSurroundingRegions(new Vector3(-50f, 0f, 0f), 1, out var regions);
			Assert.Equal((2, 1), (regions.Count, changes));
			navigator.UpdateSurroundingRegions(Vector3.zero, 1, out regions);
			// In the gap the navigator returns no regions and still counts a change.
			Assert.Equal((null, 2), (regions, changes));
			navigator.UpdateSurroundingRegions(new Vector3(-50f, 0f, 0f), 1, out regions);
			// Returning to the region left before must raise the event again; the null-conditional
			// keeps a null result from throwing here.
			Assert.Equal((2, 3), (regions?.Count, changes));
		}
	}
}
