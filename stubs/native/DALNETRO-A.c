/* Stand-in for the native angle library DALNETRO-A that AngleConfigurationUtil calls through
   [DllImport("DALNETRO-A")]: joint angles from sensor quaternions, angular velocity and two
   smoothing filters.

   Conventions, taken from AngleConfigurationUtil:
   - a quaternion is float[4] in the order w, x, y, z (QtoF); a vector is a pure quaternion
     0, x, y, z (VtoF);
   - the body frame is Forward (1,0,0), Right (0,1,0), Down (0,0,1); a segment's quaternion turns
     its own frame into the common one, so a body vector v of that segment points along q v q*;
   - the planes are numbered as AngleConfigurationUtil.PlaneType: 0 frontal, 1 sagittal,
     2 transverse; they are planes of the first segment's frame (q1);
   - angles are in degrees, positive by the right-hand rule about the axis named with each.
   Each getAngle* returns six floats, read by AngleData as angle, x, y, z, vx, vy: x, y, z is the
   second segment's vector in the first segment's frame, and the angle is atan2(vy, vx) in degrees.
   The six floats are per thread, and the caller copies them out at once. */
#include <math.h>

#define DEGREES(r) ((float)((r) * 180.0 / M_PI))

enum { FRONTAL_PLANE, SAGITTAL_PLANE, TRANSVERSE_PLANE };

static _Thread_local float six[6];

/* a times b, both w, x, y, z. */
static void multiply(const float a[4], const float b[4], float r[4])
{
    r[0] = a[0] * b[0] - a[1] * b[1] - a[2] * b[2] - a[3] * b[3];
    r[1] = a[0] * b[1] + a[1] * b[0] + a[2] * b[3] - a[3] * b[2];
    r[2] = a[0] * b[2] - a[1] * b[3] + a[2] * b[0] + a[3] * b[1];
    r[3] = a[0] * b[3] + a[1] * b[2] - a[2] * b[1] + a[3] * b[0];
}

/* The vector v2 of the second segment (q2) as seen in the first segment's frame (q1):
   q1* q2 v2 q2* q1, into b[0..2]. The quaternions need not be of unit length: every angle below is
   an atan2 of two values scaled alike. */
static void second_in_first(const float q1[4], const float v2[4], const float q2[4], float b[3])
{
    float q1c[4] = { q1[0], -q1[1], -q1[2], -q1[3] };
    float q2c[4] = { q2[0], -q2[1], -q2[2], -q2[3] };
    float t[4], u[4], r[4];

    multiply(q2, v2, t);
    multiply(t, q2c, u);
    multiply(q1c, u, t);
    multiply(t, q1, r);
    b[0] = r[1];
    b[1] = r[2];
    b[2] = r[3];
}

static float dot(const float a[3], const float b[3])
{
    return a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
}

static float *fill(const float b[3], float vx, float vy)
{
    six[0] = DEGREES(atan2(vy, vx));
    six[1] = b[0];
    six[2] = b[1];
    six[3] = b[2];
    six[4] = vx;
    six[5] = vy;
    return six;
}

/* The axes of a plane of the first segment's frame: u where the in-plane angle is 0, w where it is
   +90, n the normal (u to w turns right-handed about n).
   frontal: u Down, w Left, n Forward; sagittal: u Down, w Forward, n Right;
   transverse: u Forward, w Right, n Down. Any other number leaves all three zero. */
static void plane_axes(int planeType, float u[3], float w[3], float n[3])
{
    switch (planeType)
    {
        case FRONTAL_PLANE:
            u[2] = 1; w[1] = -1; n[0] = 1;
            break;
        case SAGITTAL_PLANE:
            u[2] = 1; w[0] = 1; n[1] = 1;
            break;
        case TRANSVERSE_PLANE:
            u[0] = 1; w[1] = 1; n[2] = 1;
            break;
    }
}

/* Vector to vector: the angle between v1 of the first segment and v2 of the second, 0 to 180,
   signed by the turn from the first to the second about the first segment's Right axis (its Down
   axis when v1 is Right itself); -180 to 180. vx is the cosine part, vy the signed sine part. */
float *getAngleV(float v1[4], float q1[4], float v2[4], float q2[4])
{
    float a[3] = { v1[1], v1[2], v1[3] };
    float r[3] = { 0, v1[2] != 0 ? 0 : 1, v1[2] != 0 ? 1 : 0 };
    float b[3], c[3], s;

    second_in_first(q1, v2, q2, b);
    c[0] = a[1] * b[2] - a[2] * b[1];
    c[1] = a[2] * b[0] - a[0] * b[2];
    c[2] = a[0] * b[1] - a[1] * b[0];
    s = sqrtf(dot(c, c));
    return fill(b, dot(a, b), dot(c, r) < 0 ? -s : s);
}

/* First-stage plane: the direction of v2's projection on the plane, from u towards w, -180 to 180
   (frontal: from Down, positive towards Left; sagittal: from Down, positive towards Forward;
   transverse: from Forward, positive towards Right). vx, vy are the projection's u and w parts. */
float *getAngleP(int planeType, float q1[4], float v2[4], float q2[4])
{
    float u[3] = { 0 }, w[3] = { 0 }, n[3] = { 0 }, b[3];

    plane_axes(planeType, u, w, n);
    second_in_first(q1, v2, q2, b);
    return fill(b, dot(b, u), dot(b, w));
}

/* Second-stage plane: how far v2 leaves the plane, -90 to 90, positive towards the normal
   (frontal: Forward; sagittal: Right; transverse: Down). vx is the length of the projection on the
   plane, vy the part along the normal. */
float *getAngleP2(int planeType, float q1[4], float v2[4], float q2[4])
{
    float u[3] = { 0 }, w[3] = { 0 }, n[3] = { 0 }, b[3], bu, bw;

    plane_axes(planeType, u, w, n);
    second_in_first(q1, v2, q2, b);
    bu = dot(b, u);
    bw = dot(b, w);
    return fill(b, sqrtf(bu * bu + bw * bw), dot(b, n));
}

/* Degrees per unit of dt. */
float getAngularVelocity(float cur_angle, float prev_angle, float dt)
{
    return (cur_angle - prev_angle) / dt;
}

/* Exponentially weighted average: the first value is kept, then each result is scale times the
   previous result plus (1 - scale) times the new value. */
void doWeightingAverage(float *data, float *result, int length, float scale)
{
    int i;

    for (i = 0; i < length; i++)
        result[i] = i == 0 ? data[0] : scale * result[i - 1] + (1 - scale) * data[i];
}

/* Trailing moving average: the mean of the last size values up to each one (fewer at the start). */
void doMovingAverage(float *data, float *result, int length, int size)
{
    float sum = 0;
    int i;

    for (i = 0; i < length; i++)
    {
        sum += data[i];
        if (i >= size)
            sum -= data[i - size];
        result[i] = sum / (i < size ? i + 1 : size);
    }
}
