// Stand-in for the AGX Dynamics native API (agx, agxSDK, agxCollide, agxDriveTrain, agxPowerLine, agxTerrain):
// a plain store of what the code sets, read back by the same getters. There is no solver: quantities only a
// solver computes (constraint angles and speeds, body velocities, particle-geometry contacts, particles in a
// shovel, engine RPM) are values or lists the host or a test fills, as the solver would. Host-facing members,
// which AGX has no name for: Constraint1DOF.setCurrentAngle/setCurrentSpeed, RigidBody.setVelocity,
// CombustionEngine.setRPM, ParticleGeometryContactPtr(particleId, geometryId).
// After each step the per-step results (contacts, a terrain's modified vertices) are cleared.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace agx
{
    public class Vec3
    {
        public double x, y, z;
        public Vec3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public static Vec3 Z_AXIS() => new Vec3(0, 0, 1);
        public double length() => Math.Sqrt(x * x + y * y + z * z);
    }

    public class Vec2i
    {
        public long x, y;
        public Vec2i(long x, long y) { this.x = x; this.y = y; }
    }

    public class Quat
    {
        public double x, y, z, w;
        public Quat(double x, double y, double z, double w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        /// <summary>
        /// The result is not normalized here: for unit vectors a and b its length is the square
        /// root of 2(1 + a·b), and it is zero for opposite vectors. AGX gives a unit rotation.
        /// </summary>
        public Quat(Vec3 from, Vec3 to) { x = from.y * to.z - from.z * to.y; y = from.z * to.x - from.x * to.z; z = from.x * to.y - from.y * to.x; w = 1 + from.x * to.x + from.y * to.y + from.z * to.z; }
    }

    public class Frame
    {
        Quat rotate = new Quat(0, 0, 0, 1);
        public void setLocalRotate(Quat q) => rotate = q;
        public Quat getLocalRotate() => rotate;
    }

    public class RangeReal
    {
        readonly double _lower, _upper;
        public RangeReal(double lower, double upper) { _lower = lower; _upper = upper; }
        public double lower() => _lower;
        public double upper() => _upper;
    }

    public static class agxSWIG
    {
        public static double radiansToDegrees(double radians) => radians * 180.0 / Math.PI;
        public static double degreesToRadians(double degrees) => degrees * Math.PI / 180.0;
    }

    public class Uuid
    {
        readonly Guid guid = Guid.NewGuid();
        public string str() => guid.ToString();
        public bool EqualWith(Uuid other) => other != null && guid == other.guid;
    }

    public class RigidBody
    {
        Vec3 velocity = new Vec3(0, 0, 0), force = new Vec3(0, 0, 0), position = new Vec3(0, 0, 0);
        Quat rotation = new Quat(0, 0, 0, 1);
        public Vec3 getVelocity() => velocity;
        public void setVelocity(Vec3 v) => velocity = v;
        /// <summary>
        /// Forces add up here across steps, as neither this class nor EndStep clears them; AGX
        /// resets a body's added force after each time step.
        /// </summary>
        public void addForce(Vec3 f) => force = new Vec3(force.x + f.x, force.y + f.y, force.z + f.z);
        public Vec3 getForce() => force;
        public void setPosition(Vec3 p) => position = p;
        public Vec3 getPosition() => position;
        public void setRotation(Quat q) => rotation = q;
        public Quat getRotation() => rotation;
    }

    public class Motor1D
    {
        bool enable; double speed; RangeReal forceRange = new RangeReal(double.NegativeInfinity, double.PositiveInfinity);
        public void setEnable(bool value) => enable = value;
        public bool getEnable() => enable;
        public void setSpeed(double value) => speed = value;
        public double getSpeed() => speed;
        public void setForceRange(RangeReal range) => forceRange = range;
        public RangeReal getForceRange() => forceRange;
    }

    public class Constraint
    {
        public Hinge asHinge() => this as Hinge;
        public Prismatic asPrismatic() => this as Prismatic;
    }

    public class Constraint1DOF : Constraint
    {
        readonly Motor1D motor = new Motor1D();
        double angle, speed;
        public Motor1D getMotor1D() => motor;
        public double getAngle() => angle;
        public double getCurrentSpeed() => speed;
        public void setCurrentAngle(double value) => angle = value;
        public void setCurrentSpeed(double value) => speed = value;
    }

    public class Hinge : Constraint1DOF
    {
        public RigidBody body; public Frame frame;
        public Hinge() { }
        public Hinge(RigidBody body, Frame frame) { this.body = body; this.frame = frame; }
    }

    public class Prismatic : Constraint1DOF { }

    public class ParticlePtr
    {
        public uint id; Vec3 position = new Vec3(0, 0, 0);
        public void setPosition(Vec3 p) => position = p;
        public Vec3 getPosition() => position;
    }

    public class ParticleVector : List<ParticlePtr> { }

    public class GranularBodySystem
    {
        uint nextId = 10;
        readonly ParticleVector particles = new ParticleVector();
        public ParticlePtr createParticle() { var p = new ParticlePtr { id = nextId++ }; particles.Add(p); return p; }
        public ParticlePtr getParticle(uint id) => particles.Find(p => p.id == id);
        public void removeParticle(ParticlePtr particle) => particles.Remove(particle);
        public ParticleVector getParticles() => particles;
    }

    public class ParticleGeometryContactPtr
    {
        uint particleId; readonly uint geometryId;
        public ParticleGeometryContactPtr(uint particleId, uint geometryId) { this.particleId = particleId; this.geometryId = geometryId; }
        public uint getParticleId() => particleId;
        public void setParticleId(uint id) => particleId = id;
        public uint getGeometry() => geometryId;
    }
}

namespace agxCollide
{
    public class Geometry
    {
        static uint nextId;
        readonly agx.Uuid uuid = new agx.Uuid();
        readonly string name;
        public readonly uint id = ++nextId;
        public Geometry(string name) { this.name = name; }
        public agx.Uuid getUuid() => uuid;
        public string getName() => name;
    }

    public class GeometryContact { }

    public class ParticleGeometryContactVector : List<agx.ParticleGeometryContactPtr> { }

    public class Space
    {
        readonly List<Geometry> geometries = new List<Geometry>();
        readonly ParticleGeometryContactVector contacts = new ParticleGeometryContactVector();
        public void add(Geometry g) => geometries.Add(g);
        public Geometry getGeometry(uint id) => geometries.Find(g => g.id == id);
        public ParticleGeometryContactVector getParticleGeometryContacts() => contacts;
    }
}

namespace agxSDK
{
    public class Simulation
    {
        readonly agxCollide.Space space = new agxCollide.Space();
        readonly List<agx.Constraint> constraints = new List<agx.Constraint>();
        readonly List<agxPowerLine.PowerLine> powerLines = new List<agxPowerLine.PowerLine>();
        internal readonly List<agxTerrain.Terrain> terrains = new List<agxTerrain.Terrain>();
        public double getTimeStep() => UnityEngine.Time.fixedDeltaTime;
        public void add(agx.Constraint constraint) => constraints.Add(constraint);
        public void add(agxPowerLine.PowerLine powerLine) => powerLines.Add(powerLine);
        public List<agx.Constraint> getConstraints() => constraints;
        public agxCollide.Space getSpace() => space;

        /// <summary>Clears what a step computes, once its callbacks have read it.</summary>
        internal void EndStep()
        {
            space.getParticleGeometryContacts().Clear();
            foreach (var t in terrains) t.getModifiedVertices().Clear();
        }

        /// <summary>Writes what the stand-in holds, one line an object.</summary>
        public bool write(string filename)
        {
            File.WriteAllLines(filename, constraints.Select(c => c.GetType().Name)
                .Concat(powerLines.Select(p => "PowerLine " + p.getUnits().Count + " units"))
                .Concat(terrains.Select(t => "Terrain")));
            return true;
        }
    }
}

namespace agxPowerLine
{
    public class Unit
    {
        readonly List<Unit> connections = new List<Unit>();
        public bool connect(Unit other) { connections.Add(other); return true; }
        public List<Unit> getConnections() => connections;
    }

    public class RotationalDimension
    {
        readonly agx.RigidBody body = new agx.RigidBody();
        public agx.RigidBody getOrReserveBody() => body;
        /// <summary>
        /// Always the Z axis here, whatever the body's orientation, while AGX gives the dimension's
        /// direction in world coordinates.
        /// </summary>
        public agx.Vec3 getWorldDirection() => agx.Vec3.Z_AXIS();
    }

    public class PowerLine
    {
        readonly List<Unit> units = new List<Unit>();
        public bool add(Unit unit) { units.Add(unit); return true; }
        public List<Unit> getUnits() => units;
    }

    public class RotationalActuator : Unit
    {
        public readonly agx.Hinge hinge;
        public RotationalActuator(agx.Hinge hinge) { this.hinge = hinge; }
    }
}

namespace agxDriveTrain
{
    using agxPowerLine;

    public class CombustionEngineParameters
    {
        public double idleRPM = 800, airFuelRatio = 14.7;
    }

    public class Shaft : Unit
    {
        readonly RotationalDimension dimension = new RotationalDimension();
        public RotationalDimension getRotationalDimension() => dimension;
    }

    public class Gear : Unit
    {
        double ratio = 1;
        public void setGearRatio(double value) => ratio = value;
        public double getGearRatio() => ratio;
    }

    public class Differential : Unit
    {
        bool locked;
        public void setLock(bool value) => locked = value;
        public bool getLock() => locked;
    }

    public class DryClutch : Unit
    {
        bool engaged;
        public void setEngage(bool value) => engaged = value;
        public bool isEngaged() => engaged;
    }

    public class CombustionEngine : Unit
    {
        readonly CombustionEngineParameters parameters;
        double throttle, rpm, airMassFlow;
        bool enable = true;
        public CombustionEngine(CombustionEngineParameters parameters) { this.parameters = parameters; }
        public void setThrottle(double value) => throttle = value;
        public double getThrottle() => throttle;
        public void setEnable(bool value) => enable = value;
        public bool getEnable() => enable;
        public double getRPM() => enable ? rpm : 0;
        public void setRPM(double value) => rpm = value;
        /// <summary>
        /// Nothing sets this value, so it always reads 0 here; in AGX it follows the running
        /// engine.
        /// </summary>
        public double getCylinderAirMassFlow() => airMassFlow;
        public double getAirFuelRatio() => parameters.airFuelRatio;
    }
}

namespace agxTerrain
{
    public class Shovel { }

    public class SoilParticleAggregate
    {
        readonly List<agx.ParticlePtr> inner = new List<agx.ParticlePtr>();
        public List<agx.ParticlePtr> getInnerBodyParticles() => inner;
    }

    public class TerrainToolCollection
    {
        readonly SoilParticleAggregate aggregate = new SoilParticleAggregate();
        public SoilParticleAggregate getSoilParticleAggregate() => aggregate;
    }

    public class TerrainProperties
    {
        double scaling = 1;
        public void setSoilParticleSizeScaling(double value) => scaling = value;
        public double getSoilParticleSizeScaling() => scaling;
    }

    public class SoilSimulationInterface
    {
        readonly agx.GranularBodySystem gbs = new agx.GranularBodySystem();
        readonly List<uint> collisionGroups = new List<uint>();
        public agx.GranularBodySystem getGranularBodySystem() => gbs;
        public agx.ParticlePtr createSoilParticle() => gbs.createParticle();
        public void addCollisionGroup(uint group) => collisionGroups.Add(group);
        public List<uint> getCollisionGroups() => collisionGroups;
    }

    public class ModifiedVerticesVector : List<agx.Vec2i> { }

    public class Terrain
    {
        readonly Dictionary<(long, long), double> heights = new Dictionary<(long, long), double>();
        readonly ModifiedVerticesVector modified = new ModifiedVerticesVector();
        readonly Dictionary<Shovel, TerrainToolCollection> tools = new Dictionary<Shovel, TerrainToolCollection>();
        readonly SoilSimulationInterface soil = new SoilSimulationInterface();

        public void add(Shovel shovel) { if (!tools.ContainsKey(shovel)) tools[shovel] = new TerrainToolCollection(); }
        public TerrainToolCollection getToolCollection(Shovel shovel) => shovel != null && tools.TryGetValue(shovel, out var t) ? t : null;
        public double getHeight(agx.Vec2i v) => heights.TryGetValue((v.x, v.y), out var h) ? h : 0;
        public void setHeight(agx.Vec2i v, double height)
        {
            heights[(v.x, v.y)] = height;
            if (!modified.Exists(m => m.x == v.x && m.y == v.y)) modified.Add(v);
        }
        public ModifiedVerticesVector getModifiedVertices() => modified;
        public SoilSimulationInterface getSoilSimulationInterface() => soil;
        public void clearAllSoilParticles() => soil.getGranularBodySystem().getParticles().Clear();
    }
}

namespace agxCable { internal class Namespace { } }
